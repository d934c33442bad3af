using System;
using System.Collections.Generic;
using System.Linq;
using EnsureThat;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// The days a weekly or monthly schedule runs on.
    /// </summary>
    public sealed class AdvancedSchedule
    {
        private List<int> _monthDays;
        private List<MonthlyOccurrence> _monthlyOccurrences;
        private List<DayOfWeek> _weekDays;

        /// <summary>
        /// Initializes a new instance of the <see cref="AdvancedSchedule"/> class.
        /// </summary>
        public AdvancedSchedule()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AdvancedSchedule"/> class as a deep copy.
        /// </summary>
        /// <param name="other">The schedule to copy.</param>
        public AdvancedSchedule(AdvancedSchedule other)
        {
            Ensure.Any.IsNotNull(other, nameof(other));

            ScheduleType = other.ScheduleType;
            MonthDays = other.MonthDays.ToList();
            WeekDays = other.WeekDays.ToList();
            MonthlyOccurrences = other.MonthlyOccurrences.Select(x => new MonthlyOccurrence { Day = x.Day, Occurrence = x.Occurrence }).ToList();
        }

        /// <summary>
        /// Gets or sets which of the day lists applies.
        /// </summary>
        public AdvancedScheduleType ScheduleType { get; set; }

        /// <summary>
        /// Gets or sets the days of a month; -1 is the last day.
        /// </summary>
        public List<int> MonthDays
        {
            get => _monthDays ?? (_monthDays = new List<int>());
            set => _monthDays = value;
        }

        /// <summary>
        /// Gets or sets the occurrences of week days in a month, such as the second Monday.
        /// </summary>
        public List<MonthlyOccurrence> MonthlyOccurrences
        {
            get => _monthlyOccurrences ?? (_monthlyOccurrences = new List<MonthlyOccurrence>());
            set => _monthlyOccurrences = value;
        }

        /// <summary>
        /// Gets or sets the days of a week.
        /// </summary>
        public List<DayOfWeek> WeekDays
        {
            get => _weekDays ?? (_weekDays = new List<DayOfWeek>());
            set => _weekDays = value;
        }
    }
}
