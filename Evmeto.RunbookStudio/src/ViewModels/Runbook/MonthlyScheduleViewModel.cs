/*
 * Edits a monthly AdvancedSchedule through flat bindable properties. The constructor unpacks an
 * incoming schedule into ScheduleType, MonthDays, LastDayOfMonth, Day and Occurrence. A reactive
 * pipeline then rebuilds Schedule from those five properties whenever any of them changes.
 * Schedule can only be set from inside, so callers read the result from it rather than write it. A
 * rebuild keeps only ScheduleType and the day data; nothing else on the incoming schedule reaches
 * the new instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Kernel;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.ViewModels.SharedResources;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public class MonthlyScheduleViewModel : ReactiveObject
    {
        private DayOfWeek _day;
        private bool _lastDayOfMonth;
        private int[] _monthDays;
        private int? _occurrence;
        private AdvancedSchedule _schedule;
        private AdvancedScheduleType _scheduleType;
        private FluentValidation.Results.ValidationResult _validationResult;

        public MonthlyScheduleViewModel(AdvancedSchedule schedule = null)
        {
            // A null schedule, or one of type None, is replaced by a fresh DaysOfMonth schedule,
            // so the unpacking below always has a concrete type to work from.
            Schedule = schedule != null && schedule.ScheduleType != AdvancedScheduleType.None ? schedule : new AdvancedSchedule() { ScheduleType = AdvancedScheduleType.DaysOfMonth };

            ScheduleType = Schedule.ScheduleType;
            // -1 in MonthDays marks the last day of the month; it is held by LastDayOfMonth only.
            MonthDays = Schedule.MonthDays.Where(x => x != -1).ToArray();
            LastDayOfMonth = Schedule.MonthDays.Contains(-1);
            // Only the first monthly occurrence is read, and CreateSchedule writes back a single
            // one. With no occurrences, Day falls back to Sunday and Occurrence to -1.
            var occurrence = Schedule.MonthlyOccurrences.FirstOrDefault();
            Day = occurrence?.Day ?? DayOfWeek.Sunday;
            Occurrence = occurrence?.Occurrence ?? -1;

            // All five properties are loaded before this subscription because WhenAnyValue emits
            // their current values at once. As a result, Schedule is replaced by a rebuilt
            // instance as soon as the constructor runs.
            this.WhenAnyValue(x => x.ScheduleType, x => x.Day, x => x.Occurrence, x => x.LastDayOfMonth, x => x.MonthDays)
                .Select(_ =>
                {
                    return CreateSchedule();
                })
                .BindTo(this, x => x.Schedule);
        }

        public DayOfWeek Day { get => _day; set => this.RaiseAndSetIfChanged(ref _day, value); }
        public bool LastDayOfMonth { get => _lastDayOfMonth; set => this.RaiseAndSetIfChanged(ref _lastDayOfMonth, value); }

        public int[] MonthDays { get => _monthDays; set => this.RaiseAndSetIfChanged(ref _monthDays, value); }

        public int? Occurrence { get => _occurrence; set => this.RaiseAndSetIfChanged(ref _occurrence, value); }

        [NoChangeTracking]
        public AdvancedSchedule Schedule { get => _schedule; private set => this.RaiseAndSetIfChanged(ref _schedule, value); }

        public AdvancedScheduleType ScheduleType { get => _scheduleType; set => this.RaiseAndSetIfChanged(ref _scheduleType, value); }

        [NoChangeTracking]
        public FluentValidation.Results.ValidationResult ValidationResult { get => _validationResult; set => this.RaiseAndSetIfChanged(ref _validationResult, value); }

        /// <summary>
        /// Builds a new schedule from the current property values. Only the branch for the selected
        /// ScheduleType is filled, so switching type drops the other kind of day data.
        /// </summary>
        private AdvancedSchedule CreateSchedule()
        {
            var schedule = new AdvancedSchedule
            {
                ScheduleType = ScheduleType
            };

            if (ScheduleType == AdvancedScheduleType.DaysOfMonth)
            {
                // The -1 marker goes first: with LastDayOfMonth true and MonthDays {1, 15}, the
                // result holds -1, 1, 15.
                if (LastDayOfMonth)
                {
                    schedule.MonthDays.Add(-1);
                }

                schedule.MonthDays.AddRange(MonthDays);
            }
            else
            {
                // For any type other than DaysOfMonth, the schedule carries exactly one occurrence
                // built from Day and Occurrence.
                var monthlyOccurrence = new MonthlyOccurrence()
                {
                    Day = Day,
                    Occurrence = Occurrence
                };

                schedule.MonthlyOccurrences.Add(monthlyOccurrence);
            }

            return schedule;
        }
    }
}
