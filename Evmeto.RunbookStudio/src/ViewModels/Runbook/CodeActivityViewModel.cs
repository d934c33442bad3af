/*
 * Wraps a PowerShell script activity model for the graphical runbook editor, holding the script,
 * output type name and exception setting. Values are read from the model on construction and later
 * edits are pushed back to the model through one-way bindings. The fixed Name and the default link
 * type depend on the runbook type and on the declared output type.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public sealed class CodeActivityViewModel : LoopableActivityViewModelBase, ICodeActivityViewModel
    {
        readonly IViewModelFactory _viewModelFactory;

        string _outputTypeName;
        string _scriptBlock;

        public CodeActivityViewModel(IGraphicalRunbookViewModel runbook, WorkflowScriptActivity model, IMessageService messageService, IViewModelFactory viewModelFactory)
            : base(runbook, model, messageService)
        {
            Ensure.Any.IsNotNull(runbook, nameof(runbook));
            _viewModelFactory = Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

            // Read once here, so Name and IsPowerShellWorkflow do not follow later changes to the
            // runbook type.
            IsPowerShellWorkflow = Runbook.RunbookType == RunbookType.PowerShellWorkflow;
            Name = IsPowerShellWorkflow ? "PowerShell Workflow Code" : "PowerShell Code";
            Icon = runbook.GetIconUrl(this);
            IconToolTip = Name;

            // Loading from the model under suppressed notifications keeps these first assignments
            // from raising property changes.
            using (SuppressChangeNotifications())
            {
                ScriptBlock = Model.Process;
                ExceptionsToErrors = Model.ExceptionsToErrors;
                OutputTypeName = Model.OutputTypeName;
            }

            // Each binding skips the value WhenAnyValue emits on subscribe, so the model is
            // written only when a property changes after construction.
            this.WhenAnyValue(x => x.ScriptBlock).Skip(1).BindTo(Model, x => x.Process);
            this.WhenAnyValue(x => x.ExceptionsToErrors).Skip(1).BindTo(Model, x => x.ExceptionsToErrors);
            this.WhenAnyValue(x => x.OutputTypeName).Skip(1).BindTo(Model, x => x.OutputTypeName);
        }

        /// <summary>
        /// With no declared output type the default link is a sequence link; any non-empty type name
        /// gives a pipeline link.
        /// </summary>
        public override LinkType GetDefaultLinkType()
        {
            return string.IsNullOrEmpty(OutputTypeName) ? LinkType.Sequence : LinkType.Pipeline;
        }

        public override string Name { get; }

        public WorkflowScriptActivity Model => base.Model as WorkflowScriptActivity;

        public bool IsPowerShellWorkflow { get; }

        public string OutputTypeName
        {
            get => _outputTypeName;
            set => this.RaiseAndSetIfChanged(ref _outputTypeName, value);
        }

        public string ScriptBlock
        {
            get => _scriptBlock;
            set => this.RaiseAndSetIfChanged(ref _scriptBlock, value);
        }

        public override IRunbookStudioScreen CreateTaskScreen()
        {
            // The factory builds the task screen for this activity; this class keeps no reference
            // to it.
            return _viewModelFactory.CreateTaskViewModel(this);
        }
    }
}
