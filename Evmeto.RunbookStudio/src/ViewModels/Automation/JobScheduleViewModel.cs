/*
 * Shows one link between a runbook and a schedule, looking up the linked schedule asset through
 * the parent account view model and mirroring its name, enabled flag and next run into bindable
 * properties. Construction fails if the named schedule is not found. Delete asks the parent to
 * remove the link. Update either pushes the link itself or pushes the schedule and re-reads it,
 * depending on the link's sync status. Errors from either command go to the message service.
 */
using System;
using System.Linq;
using System.Reactive;
using EnsureThat;
using JetBrains.Annotations;
using Evmeto.RunbookStudio.Cloud;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    [UsedImplicitly]
    public class JobScheduleViewModel : ReactiveObject, IJobScheduleViewModel
    {
        private ScheduleAsset _schedule;
        private string _scheduleName;
        private bool _isEnabled;
        private DateTimeOffset? _nextRun;

        public JobScheduleViewModel(IAutomationAccountViewModel parent, JobSchedule jobSchedule, IMessageService messageService)
        {
            Ensure.Any.IsNotNull(parent, nameof(parent));
            JobSchedule = Ensure.Any.IsNotNull(jobSchedule, nameof(jobSchedule));
            Ensure.Any.IsNotNull(messageService, nameof(messageService));

            // A null lookup result throws instead of leaving Schedule null, because the
            // subscription below reads its fields at once.
            Schedule = parent.FindAssetByName<ScheduleAsset>(jobSchedule.ScheduleName);
            if (Schedule == null)
            {
                throw new CloudOperationException($"The schedule '{jobSchedule.ScheduleName}' was not found.");
            }

            // WhenAnyValue emits the current value on subscription, so the three mirrored
            // properties are filled here and refilled whenever Schedule is replaced.
            this.WhenAnyValue(x => x.Schedule)
                .Subscribe(x =>
                    {
                        ScheduleName = x.Name;
                        IsEnabled = x.IsEnabled;
                        NextRun = x.NextRun;
                    }
                );

            Delete = ReactiveCommand.CreateFromTask(async _ => { await parent.DeleteAsync(jobSchedule); });
            Delete.ThrownExceptions.Subscribe(ex => { messageService.ShowError("Failed to unlink the schedule from the runbook. " + ex.Message); });

            Update = ReactiveCommand.Create(() =>
            {
                // A link made locally, or one whose upload failed, is created or updated against
                // the runbook it names. Any other sync status means the link already exists, so
                // only the schedule is pushed.
                if ((jobSchedule.SyncStatus == SyncStatus.CreatedOnPrem) || (jobSchedule.SyncStatus == SyncStatus.UploadError))
                {
                    RunbookAsset runbook = parent.FindAssetByName<RunbookAsset>(JobSchedule.RunbookName);
                    parent.CreateOrUpdateJobSchedule(runbook, jobSchedule);
                }
                else
                {
                    parent.CreateOrUpdateSchedule(Schedule);
                    // Re-reading after the push refreshes the mirrored properties through the
                    // subscription above, but only when the lookup returns a different object.
                    Schedule = parent.FindAssetByName<ScheduleAsset>(jobSchedule.ScheduleName);
                }
            });
            Update.ThrownExceptions.Subscribe(ex => { messageService.ShowError("Failed to update the schedule. " + ex.Message); });
        }

        public JobSchedule JobSchedule { get; }

        public ScheduleAsset Schedule
        {
            get => _schedule;
            private set => this.RaiseAndSetIfChanged(ref _schedule, value);
        }

        public ReactiveCommand<Unit, Unit> Delete { get; }
        public ReactiveCommand<Unit, Unit> Update { get; }

        public string ScheduleName
        {
            get => _scheduleName;
            private set => this.RaiseAndSetIfChanged(ref _scheduleName, value);
        }

        public DateTimeOffset? NextRun
        {
            get => _nextRun;
            private set => this.RaiseAndSetIfChanged(ref _nextRun, value);
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            private set => this.RaiseAndSetIfChanged(ref _isEnabled, value);
        }
    }
}
