/*
 * Job schedules as a read-only observable collection of the concrete JobScheduleViewModel, a
 * settable selected item of that type and an ICommand for a new schedule.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Evmeto.RunbookStudio.ViewModels.Automation;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public interface IJobScheduleListViewModel
    {
        ReadOnlyObservableCollection<JobScheduleViewModel> JobSchedules { get;}
        ICommand NewSchedule { get;}
        JobScheduleViewModel SelectedItem { get; set; }
    }
}
