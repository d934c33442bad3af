/*
 * Shows a code activity's script in an editable text document and copies the full text back to the
 * activity's ScriptBlock after edits settle. The label and hint depend on whether the runbook is a
 * PowerShell Workflow. The context menu builder and the TextChanged subscription are combined into
 * one disposable and released together on Dispose.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using EnsureThat;
using Infragistics.Controls.Menus;
using Infragistics.Documents;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Resources;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public sealed class CodeActivityCodeViewModel : GroupViewModel
    {
        readonly PowerShellMenuBuilder _menuBuilder;
        readonly IDisposable _cleanUp;

        public CodeActivityCodeViewModel(ICodeActivityViewModel parent, IFileService fileService, IMessageService messageService)
            : base(messageService, "Code")
        {
            Ensure.Any.IsNotNull(parent, nameof(parent));
            Ensure.Any.IsNotNull(fileService, nameof(fileService));

            _menuBuilder = new PowerShellMenuBuilder(parent.Model, fileService);

            Icon = Glyphs.CodeLarge;
            Code = new TextDocument();
            // The document is filled before the TextChanged subscription exists, so loading the
            // script does not write it back to the parent.
            Code.InitializeText(parent.ScriptBlock);
            Label = parent.IsPowerShellWorkflow ? "PowerShell Workflow Code" : "PowerShell Code";
            Hint = parent.IsPowerShellWorkflow ? CommonStrings.PowerShellWorkflowCodeHint : CommonStrings.PowerShellCodeHint;

            // FromEventPattern attaches the handler on subscribe and removes it when the
            // subscription is disposed. After ThrottleUserInput the whole current snapshot text is
            // written, not the changed range.
            IDisposable textChangedSubscription = Observable.FromEventPattern<TextChangedEventArgs>(
                    handler => Code.TextChanged += handler,
                    handler => Code.TextChanged -= handler)
                .ThrottleUserInput()
                .Subscribe(_ => { parent.ScriptBlock = Code.CurrentSnapshot.GetText(); });

            _cleanUp = new CompositeDisposable(_menuBuilder, textChangedSubscription);
        }

        public TextDocument Code { get; set; }

        public string Hint { get; }

        public string Label { get; }

        public void UpdateContextMenu(XamContextMenu contextMenu)
        {
            _menuBuilder.BuildContextMenu(contextMenu);
        }

        protected override void Dispose(bool disposing)
        {
            _cleanUp?.Dispose();
            base.Dispose(disposing);
        }
    }
}
