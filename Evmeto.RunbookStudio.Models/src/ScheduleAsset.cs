using System;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// A schedule of an automation account, to which runbooks are linked by job schedules.
    /// </summary>
    public sealed class ScheduleAsset : CloudResource
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScheduleAsset"/> class.
        /// </summary>
        public ScheduleAsset()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScheduleAsset"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="parentResourceId">The id of the automation account.</param>
        public ScheduleAsset(string name, Guid parentResourceId) : base(name, parentResourceId)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScheduleAsset"/> class as a deep copy that
        /// syncs as a new resource.
        /// </summary>
        /// <param name="other">The schedule to copy.</param>
        public ScheduleAsset(ScheduleAsset other) : base(other)
        {
            AdvancedSchedule = other.AdvancedSchedule == null ? null : new AdvancedSchedule(other.AdvancedSchedule);
            ExpiryTime = other.ExpiryTime;
            Frequency = other.Frequency;
            Interval = other.Interval;
            IsEnabled = other.IsEnabled;
            NextRun = other.NextRun;
            StartTime = other.StartTime;
        }

        /// <summary>
        /// Gets or sets the week days, month days or monthly occurrences the schedule runs on; null
        /// when it has none.
        /// </summary>
        public AdvancedSchedule AdvancedSchedule { get; set; }

        /// <summary>
        /// Gets or sets the time the schedule expires; null when it never does.
        /// </summary>
        public DateTimeOffset? ExpiryTime { get; set; }

        /// <summary>
        /// Gets or sets the frequency.
        /// </summary>
        public ScheduleFrequency Frequency { get; set; }

        /// <summary>
        /// Gets or sets how many units of the frequency lie between two runs.
        /// </summary>
        public byte? Interval { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the schedule is enabled.
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Gets or sets the time of the next run.
        /// </summary>
        public DateTimeOffset? NextRun { get; set; }

        /// <summary>
        /// Gets or sets the time of the first run.
        /// </summary>
        public DateTimeOffset? StartTime { get; set; }

        /// <inheritdoc />
        public override void Accept(ICloudResourceVisitor visitor) => visitor.Visit(this);
    }
}
