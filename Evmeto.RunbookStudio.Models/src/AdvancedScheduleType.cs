namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// Which day list of an <see cref="AdvancedSchedule"/> applies. None is 0, the default of an
    /// unset field.
    /// </summary>
    public enum AdvancedScheduleType
    {
        None,

        /// <summary>
        /// Runs on the week days.
        /// </summary>
        Weekly,

        /// <summary>
        /// Runs on the month days.
        /// </summary>
        DaysOfMonth,

        /// <summary>
        /// Runs on the monthly occurrences of week days.
        /// </summary>
        DaysOfWeek
    }
}
