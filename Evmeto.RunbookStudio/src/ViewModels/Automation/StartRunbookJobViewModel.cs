/*
 * Builds the dialog that starts a runbook job. The base class collects values for the runbook's
 * parameters, or for an empty parameter list when no asset is given. This class adds a choice of
 * where the job runs: "Azure" or one of the hybrid worker groups listed from the runbook's parent.
 * Saving starts the job through the Azure service and stores the returned job in Result.
 */
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Validators;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DynamicData.Kernel;
using EnsureThat;
using FluentValidation.Results;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public sealed class StartRunbookJobViewModel : RunbookJobViewModelBase, IDialogViewModel<RunbookJob>
    {
        private static readonly StartRunbookJobValidator Validator = new StartRunbookJobValidator();
        private readonly IAzureService _azureService;
        private string _runOn;

        /// <summary>
        /// The published runbook's parameters are offered; the job runs in Azure unless a hybrid
        /// worker group is chosen.
        /// </summary>
        public StartRunbookJobViewModel(RunbookAsset runbookAsset, IAzureService azureService, IMessageService messageService)
            : base(runbookAsset, runbookAsset?.Parameters ?? new List<Parameter>(), messageService)
        {
            // This must be assigned before ListRunOnOptions runs, because that method queries the
            // service.
            _azureService = Ensure.Any.IsNotNull(azureService, nameof(azureService));

            // ToList materializes the options once, so the asset query is not repeated each time
            // the list is enumerated.
            RunOnOptions = ListRunOnOptions().ToList();
            // "Azure" is always the first option, so it is the default.
            RunOn = RunOnOptions.First();
        }

        protected override async Task<ValidationResult> DoValidate()
        {
            return await Validator.ValidateAsync(this);
        }

        public IEnumerable<string> RunOnOptions { get; }

        public string RunOn
        {
            get { return _runOn; }
            set { this.RaiseAndSetIfChanged(ref _runOn, value); }
        }

        /// <summary>
        /// Set only by DoSave after the service call returns.
        /// </summary>
        public Optional<RunbookJob> Result { get; private set; }

        protected override async Task<bool?> DoSave()
        {
            // RunOn is not a parameter from the runbook
            // but required when calling the azure service
            string runOn = RunOn.Equals("Azure", System.StringComparison.Ordinal) ? string.Empty : RunOn;

            Result = await _azureService.StartRunbookJob(Runbook, runOn, this.ParameterValues);

            return true;
        }

        /// <summary>
        /// "Azure" comes first, followed by group names sorted by name: groups web and db give
        /// Azure, db, web.
        /// </summary>
        public IEnumerable<string> ListRunOnOptions()
        {
            List<string> options = new List<string>() { "Azure" };

            var hybridWorkerGroups = _azureService.ListAssets<HybridWorkerGroup>(Runbook.ParentId);
            options.AddRange(hybridWorkerGroups.OrderBy(x => x.Name).Select(x => x.Name));

            return options;
        }
    }
}
