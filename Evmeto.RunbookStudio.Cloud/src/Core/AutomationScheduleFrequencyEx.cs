/*
 * Maps the cloud automation schedule frequency onto the local ScheduleFrequency enum one member at
 * a time. Comparing a null source with any member is false, so null only reaches its own check
 * after all six fail. Any other unmatched value throws as well, so callers get either a mapped
 * frequency or a CloudOperationException.
 */
using Azure.ResourceManager.Automation.Models;
using EnsureThat;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Cloud.Core
{
    /// <summary>
    /// Custom mapping rules for copying between local and cloud types.
    /// </summary>
    public static class AutomationScheduleFrequencyEx
    {
        /// <summary>
        /// Converts the specified automation schedule frequency to the corresponding local value.
        /// </summary>
        public static ScheduleFrequency ConvertToLocal(this AutomationScheduleFrequency? source)
        {
            if (source == AutomationScheduleFrequency.Minute)
                return ScheduleFrequency.Minute;
            if (source == AutomationScheduleFrequency.Hour)
                return ScheduleFrequency.Hour;
            if (source == AutomationScheduleFrequency.Day)
                return ScheduleFrequency.Day;
            if (source == AutomationScheduleFrequency.Week)
                return ScheduleFrequency.Week;
            if (source == AutomationScheduleFrequency.Month)
                return ScheduleFrequency.Month;
            if (source == AutomationScheduleFrequency.OneTime)
                return ScheduleFrequency.OneTime;

            // This check comes after the member comparisons so that a missing value gets its own
            // message instead of the unsupported-value one.
            if(source == null)
                throw new CloudOperationException($"Automation schedule frequency is undefined.");

            throw new CloudOperationException($"Automation schedule frequence '{source}' is not supported.");
        }
    }
}
