/*
 * Edits the week days of an AdvancedSchedule through seven checkbox flags. The constructor unpacks
 * the incoming schedule's WeekDays into the flags. After that, any flag change rebuilds Schedule
 * from the current schedule, with WeekDays replaced by the checked days. Schedule has a public
 * setter, but setting it does not refresh the flags; the next toggle rebuilds from whatever
 * schedule was assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public class WeeklyScheduleViewModel : ReactiveObject
    {
        private bool _friday;
        private bool _monday;
        private bool _saturday;
        private AdvancedSchedule _schedule;
        private bool _sunday;
        private bool _thursday;
        private bool _tuesday;
        private ValidationResult _validationResult;
        private bool _wednesday;

        public WeeklyScheduleViewModel(AdvancedSchedule schedule = null)
        {
            // The field is assigned directly, so no change notification is raised during
            // construction. A null schedule, or one of type None, becomes a fresh Weekly schedule.
            _schedule = schedule != null && schedule.ScheduleType != AdvancedScheduleType.None ? schedule : new AdvancedSchedule() { ScheduleType = AdvancedScheduleType.Weekly };

            // Flags are loaded before the subscription below, so its first emissions reflect the
            // incoming days.
            Monday = Schedule.WeekDays.Contains(DayOfWeek.Monday);
            Tuesday = Schedule.WeekDays.Contains(DayOfWeek.Tuesday);
            Wednesday = Schedule.WeekDays.Contains(DayOfWeek.Wednesday);
            Thursday = Schedule.WeekDays.Contains(DayOfWeek.Thursday);
            Friday = Schedule.WeekDays.Contains(DayOfWeek.Friday);
            Saturday = Schedule.WeekDays.Contains(DayOfWeek.Saturday);
            Sunday = Schedule.WeekDays.Contains(DayOfWeek.Sunday);

            // Each WhenAnyValue emits its current value on subscription, so Schedule is rebuilt
            // seven times while the constructor runs and once for each later toggle.
            Observable.Merge(
                    this.WhenAnyValue(x => x.Monday),
                    this.WhenAnyValue(x => x.Tuesday),
                    this.WhenAnyValue(x => x.Wednesday),
                    this.WhenAnyValue(x => x.Thursday),
                    this.WhenAnyValue(x => x.Friday),
                    this.WhenAnyValue(x => x.Saturday),
                    this.WhenAnyValue(x => x.Sunday)
                )
                .Subscribe(_ =>
                {
                    // The current Schedule is passed to the AdvancedSchedule constructor and only
                    // WeekDays is overwritten. The monthly view model, by contrast, starts from a
                    // new empty schedule.
                    Schedule = new AdvancedSchedule(Schedule)
                    {
                        WeekDays = GetDaysOfWeek()
                    };
                });
        }

        public bool Friday { get => _friday; set => this.RaiseAndSetIfChanged(ref _friday, value); }

        public bool Monday { get => _monday; set => this.RaiseAndSetIfChanged(ref _monday, value); }

        public bool Saturday { get => _saturday; set => this.RaiseAndSetIfChanged(ref _saturday, value); }

        [NoChangeTracking]
        public AdvancedSchedule Schedule { get => _schedule; set => this.RaiseAndSetIfChanged(ref _schedule, value); }

        public bool Sunday { get => _sunday; set => this.RaiseAndSetIfChanged(ref _sunday, value); }

        public bool Thursday { get => _thursday; set => this.RaiseAndSetIfChanged(ref _thursday, value); }

        public bool Tuesday { get => _tuesday; set => this.RaiseAndSetIfChanged(ref _tuesday, value); }
        [NoChangeTracking]
        public ValidationResult ValidationResult { get => _validationResult; set => this.RaiseAndSetIfChanged(ref _validationResult, value); }

        public bool Wednesday { get => _wednesday; set => this.RaiseAndSetIfChanged(ref _wednesday, value); }

        /// <summary>
        /// Lists checked days in Monday-to-Sunday order rather than DayOfWeek numbering, where
        /// Sunday is 0. With Monday and Sunday checked, the result is Monday, Sunday; with nothing
        /// checked, it returns an empty list.
        /// </summary>
        private List<DayOfWeek> GetDaysOfWeek()
        {
            var days = new List<DayOfWeek>();
            if (Monday)
            {
                days.Add(DayOfWeek.Monday);
            }

            if (Tuesday)
            {
                days.Add(DayOfWeek.Tuesday);
            }

            if (Wednesday)
            {
                days.Add(DayOfWeek.Wednesday);
            }

            if (Thursday)
            {
                days.Add(DayOfWeek.Thursday);
            }

            if (Friday)
            {
                days.Add(DayOfWeek.Friday);
            }

            if (Saturday)
            {
                days.Add(DayOfWeek.Saturday);
            }

            if (Sunday)
            {
                days.Add(DayOfWeek.Sunday);
            }

            return days;
        }
    }
}
