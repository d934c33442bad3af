/*
 * Builds the right-click menu for a script editor tied to one runbook element. The menu has an
 * Insert submenu for upstream activity outputs and runbook parameters, an Error Message item in
 * error handlers, and then Cut, Copy and Paste. Every insert item shares one command whose
 * parameter is the PowerShell text to insert, and the command pastes that text through the
 * clipboard. All lookups use one activity: the element itself or, for a link, the link's parent
 * activity. Dispose releases the shared command that the built items reference.
 */
using EnsureThat;
using Infragistics.Controls.Menus;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;
using System.Linq;
using System.Reactive;
using System;
using System.Windows.Input;

namespace Evmeto.RunbookStudio.Helpers
{
    public sealed class PowerShellMenuBuilder : IDisposable
    {
        public PowerShellMenuBuilder(RunbookElement element, IFileService fileService)
        {
            _runbookElement = Ensure.Any.IsNotNull(element, nameof(element));
            Ensure.Any.IsNotNull(fileService, nameof(fileService));

            // Inserts text by pasting it: the current clipboard text is saved and replaced by the
            // snippet, Paste runs against the focused element (null target), and the saved text is
            // put back. The restore must come after Paste, or the user's own clipboard text would
            // be pasted instead.
            _insertCommand = ReactiveCommand.Create<string>(x =>
            {
                var prev = fileService.GetClipboardText();
                fileService.CopyTextToClipboard(x);
                ApplicationCommands.Paste.Execute(null, null);
                fileService.CopyTextToClipboard(prev);
            });
        }

        public void Dispose()
        {
            _insertCommand?.Dispose();
        }

        /// <summary>
        /// Fills the given menu, or whatever the builder makes from null, and returns it; without a
        /// parent activity only the edit items are added.
        /// </summary>
        public XamContextMenu BuildContextMenu(XamContextMenu contextMenu = null)
        {
            var menuBuilder = new ContextMenuBuilder(contextMenu);
            var activity = GetParentActivity();
            
            if (activity == null)
            {
                //No Activity, no insert menu.
                AddEditMenuItems(menuBuilder);
                return menuBuilder.ContextMenu;
            }

            var runbook = activity.Runbook;
            // Insert holds the Activity Output and Insert Parameter submenus, in that order.
            var insertMenu = menuBuilder.AddMenuItem("Insert");

            AddInsertSmartOutputMenu(insertMenu, activity);
            AddInsertRunbookParameterMenu(insertMenu, runbook);

            // Only an activity the runbook treats as its error handler gets a top-level Error
            // Message item, which inserts $Error.Exception.Message.
            if (runbook.IsErrorHandler(activity))
            {
                menuBuilder.AddMenuItem("Error Message").WithCommand(_insertCommand).WithCommandParameter("$Error.Exception.Message");
            }

            menuBuilder.AddSeparator();
            
            AddEditMenuItems(menuBuilder);

            return menuBuilder.ContextMenu;
        }

        private static void AddEditMenuItems(ContextMenuBuilder menuBuilder)
        {
            menuBuilder.AddMenuItem("Cut")
                .WithCommand(ApplicationCommands.Cut)
                .WithIcon("/Images/Cut_Light_32x32.png")
                .WithInputGesture("Ctrl+X");

            menuBuilder.AddMenuItem("Copy")
                .WithCommand(ApplicationCommands.Copy)
                .WithIcon("/Images/Copy_Light_32x32.png")
                .WithInputGesture("Ctrl+C");

            menuBuilder.AddMenuItem("Paste")
                .WithCommand(ApplicationCommands.Paste)
                .WithIcon("/Images/Paste_Light_32x32.png")
                .WithInputGesture("Ctrl+V");
        }

        /// <summary>
        /// Lists runbook parameters alphabetically. Each item inserts "$" followed by the name
        /// after FormatPropertyPath, and an empty parameter set yields one disabled (None) item.
        /// </summary>
        private void AddInsertRunbookParameterMenu(IMenuItemBuilder menuBuilder, IGraphicalRunbook runbook)
        {
            var parametersMenu = menuBuilder.AddMenuItem("Insert Parameter");

            if (!runbook.Parameters.Any())
            {
                parametersMenu.AddMenuItem("(None)")
                              .Enabled(false);
                return;
            }

            var parameters = runbook.Parameters.OrderBy(x => x.Name);

            foreach (var parameter in parameters)
            {
                var pipelineSafe = parameter.Name.FormatPropertyPath();

                parametersMenu.AddMenuItem(parameter.Name)
                    .WithCommand(_insertCommand)
                    .WithCommandParameter("$" + pipelineSafe);
            }
        }

        /// <summary>
        /// Adds one item per candidate activity, sorted by name. If data flows by pipeline from
        /// that activity to the target, and it is a smart activity with declared outputs, the item
        /// becomes a submenu of outputs, each inserting $ActivityOutput['Name'].Output. Otherwise
        /// the item itself inserts the whole $ActivityOutput['Name'].
        /// </summary>
        private void AddInsertSmartOutputMenu(IMenuItemBuilder menuBuilder, Activity activity)
        {
            var smartOutputsMenu = menuBuilder.AddMenuItem("Activity Output");

            //When inserting outputs for a link, the link's parent activity is offered as well as its ancestors.
            //Otherwise we get the activities that are ancestors of the insertion target.
            var activities = (_runbookElement is ActivityLink
                    ? activity.FindAncestors().StartWith(activity)
                    : activity.FindAncestors()).ToList();

            //If there are no outputs, present the user with a wee message.
            if (!activities.Any())
            {
                smartOutputsMenu.AddMenuItem("(None)")
                                .Enabled(false);

                return;
            }

            var orderedAncestors = activities.OrderBy(x => x.Name);

            foreach (var ancestor in orderedAncestors)
            {
                var outputsMenu = smartOutputsMenu.AddMenuItem(ancestor.Name);
                var activityName = FormatSingleQuoteString(ancestor.Name);

                if (ancestor.Runbook.HasPipelineFrom(ancestor, activity))
                {
                    //It it's a smart activity, add any defined outputs
                    if (ancestor is SmartActivity smartActivity && smartActivity.Design.Outputs.Any())
                    {
                        foreach (var smartOutput in smartActivity.Design.Outputs.OrderBy(x => x.DisplayName))
                        {
                            var pipelineSafe = smartOutput.DisplayName.FormatPropertyPath();

                            outputsMenu.AddMenuItem(smartOutput.DisplayName)
                                .WithCommand(_insertCommand)
                                .WithCommandParameter($"$ActivityOutput[{activityName}].{pipelineSafe}");
                        }
                        
                        // Skips the fallback below, so an item with outputs acts only as a submenu
                        // and carries no command of its own.
                        continue;
                    }
                }

                outputsMenu.WithCommand(_insertCommand)
                           .WithCommandParameter($"$ActivityOutput[{activityName}]");
            }
        }

        /// <summary>
        /// Wraps a value in single quotes and doubles any embedded quote, which is the PowerShell
        /// escape: Get 'VM' becomes 'Get ''VM'''.
        /// </summary>
        private static string FormatSingleQuoteString(string value)
        {
            var singleQuoted = value.Replace("'", "''");
            return $"'{singleQuoted}'";
        }        

        /// <summary>
        /// Returns an activity as itself and a link's parent looked up through its runbook (null if
        /// the link has none); any other element gives null.
        /// </summary>
        private Activity GetParentActivity()
        {
            switch (_runbookElement)
            {
                case Activity activity:
                    return activity;

                case ActivityLink link:
                    return link.ParentActivity == null 
                        ? null 
                        : link.Runbook.GetActivity(link.ParentActivity);
            }

            return null;
        }

        private static System.Collections.Generic.IEnumerable<string> ListOutputs(Activity activity)
        {
            //Smart activities have defined outputs.
            if (!(activity is SmartActivity smartActivity))
                return Enumerable.Empty<string>();

            return smartActivity.Design.Outputs.Select(x => x.DisplayName);
        }

        /// <summary>
        /// Shared by every insert item; its string parameter is the exact text pasted.
        /// </summary>
        private readonly ReactiveCommand<string, Unit> _insertCommand;
        private readonly RunbookElement _runbookElement;
    }
}
