/*
 * Read-only job schedule data: schedule name, enabled flag and a nullable next run time that may
 * be absent.
 */
using System;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public interface IJobScheduleViewModel
    {
        string ScheduleName { get; }
        DateTimeOffset? NextRun { get; }
        bool IsEnabled { get; }
    }
}
