/*
 * View model over a single runbook parameter. Its properties read straight from the model and
 * raise no change notifications of their own. Delete asks for a yes/no confirmation before
 * removing the parameter from the runbook. Update opens the add-or-update dialog; if the returned
 * name differs from the old one, the runbook is asked to update the data sources that referred to
 * the old name.
 */
using System;
using DynamicData.Kernel;
using EnsureThat;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public class RunbookParameterViewModel : ReactiveObject, IRunbookParameterViewModel
    {
        private readonly IDialogService _dialogService;

        public RunbookParameterViewModel(IGraphicalRunbookViewModel runbook,
                                         RunbookParameter parameter,
                                         IDialogService dialogService)
        {
            Runbook = Ensure.Any.IsNotNull(runbook, nameof(runbook));
            Model = Ensure.Any.IsNotNull(parameter, nameof(parameter));
            _dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));

            Delete = ReactiveCommand.Create(OnDelete);
            Update = ReactiveCommand.Create(OnUpdate);
        }

        public RunbookParameter Model { get; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Delete { get; }

        public string Description
        {
            get { return Model.Description; }
        }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Update { get; }

        public string Id
        {
            get { return Model.Id; }
        }

        public bool IsRequired
        {
            get { return Model.IsRequired; }
        }

        public string Name
        {
            get { return Model.Name; }
        }

        public int Position
        {
            get { return Model.Position; }
        }

        public IGraphicalRunbookViewModel Runbook { get; }

        public string TypeName
        {
            get { return Model.TypeName; }
        }

        private void OnDelete()
        {
            // The parameter appears in the message through the model's ToString.
            string message = $"Are you sure you want to delete the parameter '{Model}'?";

            if (_dialogService.ShowYesOrNo(message) == System.Windows.MessageBoxResult.Yes)
            {
                // Answering anything other than Yes leaves the runbook unchanged.
                Runbook.Remove(Model);
            }
        }

        private void OnUpdate()
        {
            // The name is captured before the dialog opens so it can be compared with the name the
            // dialog returns.
            string currentParameterName = Model.Name;
            Optional<RunbookParameter> parameter = _dialogService.ShowAddOrUpdateRunbookParameterDialog(Runbook, Model);

            // An empty result, as from a cancelled dialog, ends the update without touching data
            // sources.
            if (!parameter.HasValue)
            {
                return;
            }

            string newParameterName = parameter.Value.Name;

            // The comparison is ordinal. A rename that only changes case, such as "count" to
            // "Count", still counts as a change and updates the data sources.
            if (!newParameterName.Equals(currentParameterName, StringComparison.Ordinal))
            {
                // Data sources that store the old name are repointed to the new one, so they keep
                // following the renamed parameter.
                Runbook.UpdateRunbookParameterDataSources(currentParameterName, newParameterName);
            }
        }
    }
}
