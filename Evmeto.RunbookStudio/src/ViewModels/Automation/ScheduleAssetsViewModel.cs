/*
 * Lists the schedule assets of one automation account under the heading "Schedules", leaving item
 * handling to the generic collection base. It also offers a Create command that asks the parent
 * account view model to create or update a schedule, called without an existing one.
 */
using System.Reactive;
using System.Windows.Input;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.ViewModels.SharedResources;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public class ScheduleAssetsViewModel : AutomationAssetCollectionViewModel<ScheduleAsset>
    {
        private readonly ReactiveCommand<Unit, Unit> _createSchedule;

        public ScheduleAssetsViewModel(IAutomationAccountViewModel parent, IMessageService messageService, IViewModelFactory viewModelFactory)
            : base("Schedules", parent, messageService, viewModelFactory)
        {
            _createSchedule = ReactiveCommand.Create(
                () => parent.CreateOrUpdateSchedule());
        }

        /// <summary>
        /// Exposed only as ICommand, so a binding can execute it but callers cannot reach the
        /// ReactiveCommand observables such as ThrownExceptions.
        /// </summary>
        public ICommand Create
        {
            get { return _createSchedule; }
        }
    }
}
