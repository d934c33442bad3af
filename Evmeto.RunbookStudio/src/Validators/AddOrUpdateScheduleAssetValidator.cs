/*
 * Validates the add-or-update schedule form model with FluentValidation rules that the constructor
 * registers in declaration order. Each rule inspects one field, or the whole model when a check
 * spans several fields, and rules guarded by When are skipped unless their condition holds.
 * Whole-model rules set a name with WithName so their failures are labelled after the field they
 * concern rather than the model. The lower bound on the start time is read from Limits while the
 * rule runs.
 */
using System;
using System.Linq;
using FluentValidation;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Resources;
using Evmeto.RunbookStudio.ViewModels.Automation;

namespace Evmeto.RunbookStudio.Validators
{
    public class AddOrUpdateScheduleAssetValidator : AbstractValidator<AddScheduleAssetViewModel>
    {
        /// <summary>
        /// Upper bound on description length, shared by the rule and its message, so an exactly
        /// 512-character description passes.
        /// </summary>
        public const int MaxDescriptionLength = 512;

        public AddOrUpdateScheduleAssetValidator()
        {
            // -------------------------------------------------------------------
            // Schedule name
            // -------------------------------------------------------------------
            RuleFor(x => x.ScheduleName)
              .NotEmpty()
              .WithMessage("A schedule name is required.");

            // Skipped for empty names, which the rule above already reports. Allows 1 to 128
            // characters, none of < > * % & : \ ? . + /, and the lookbehind rejects a trailing
            // whitespace character, so "Nightly " fails while "Nightly run" passes.
            RuleFor(x => x.ScheduleName)
              .Length(1, 128)
              .Matches("^[^\\<\\>\\*\\%\\&\\:\\\\\\?\\.\\+\\/]+(?<!\\s)$")
              .When(x => x.ScheduleName.IsNotNullOrEmpty())
              .WithMessage(ErrorMessages.InvalidAssetName);

            // Uniqueness is not computed here; it is read from the view model's
            // IsScheduleNameUnique flag.
            RuleFor(x => x)
              .Must(x => x.IsScheduleNameUnique)
              .When(x => x.ScheduleName.IsNotNullOrEmpty())
              .WithName("ScheduleName")
              .WithMessage("You must provide a unique schedule name");

            // -------------------------------------------------------------------
            // Start time
            // -------------------------------------------------------------------
            RuleFor(x => x.StartTime)
              .NotNull()
              .WithMessage("You must provide a start time");

            // Only applies to recurring schedules with an expiration and both times present. The
            // comparison is strict, so a start and expiry of 10:00 fails.
            RuleFor(x => x)
              .Must(x => x.StartTime < x.ExpiryTime)
              .When(x => x.IsRecurring && x.IsExpirationSet && x.StartTime.HasValue && x.ExpiryTime.HasValue)
              .WithName("ExpiryTime")
              .WithMessage(x => "The expiration time must occur after the start time.");

            RuleFor(x => x)
              .Custom((viewModel, context) =>
              {
                  DateTimeOffset minStartTime = Limits.MinScheduleStartTime;
                  // The When guard ensures StartTime has a value, so this lifted comparison never
                  // sees null. A start equal to the minimum passes.
                  if (minStartTime <= viewModel.StartTime) return;

                  // The G format uses the current culture, so the text varies by locale.
                  string error = $"The start time must be on or after {minStartTime:G} UTC.";
                  context.AddFailure("StartTime", error);
              })
              .When(schedule => schedule.StartTime.HasValue);

            // -------------------------------------------------------------------
            // Schedule frequency
            // -------------------------------------------------------------------
            RuleFor(x => x.Interval)
              .Must(x => x.HasValue)
              .WithMessage("You must provide a value.");

            // Only applies to weekly schedules and fails when no weekday is selected.
            RuleFor(x => x)
              .Must(x => x.WeeklySchedule.Schedule.WeekDays.Any())
              .When(x => x.Frequency == ScheduleFrequency.Week)
              .WithName("WeeklySchedule")
              .WithMessage("You must select one or more days of the week.");

            RuleFor(x => x)
              .Must(x => x.MonthlySchedule.Schedule.MonthDays.Any())
              .When(x => x.Frequency == ScheduleFrequency.Month && x.MonthlySchedule.ScheduleType == AdvancedScheduleType.DaysOfMonth)
              .WithName("MonthlySchedule")
              .WithMessage("You must select one or more calendar days.");

            // Monthly schedules set by weekday need an occurrence, while those set by calendar day
            // need at least one day selected.
            RuleFor(x => x)
              .Must(x => x.MonthlySchedule.Occurrence.HasValue)
              .When(x => x.Frequency == ScheduleFrequency.Month && x.MonthlySchedule.ScheduleType == AdvancedScheduleType.DaysOfWeek)
              .WithName("Occurrence")
              .WithMessage("You must specify an occurrence.");

            // -------------------------------------------------------------------
            // Expiry time
            // -------------------------------------------------------------------
            RuleFor(x => x.ExpiryTime)
              .NotNull()
              .When(x => x.IsExpirationSet)
              .WithMessage("You must provide an expiration time.");

            // -------------------------------------------------------------------
            // Description
            // -------------------------------------------------------------------
            RuleFor(x => x.Description)
              .Must(x => x.Length <= MaxDescriptionLength)
              .When(x => x.Description.IsNotNullOrEmpty())
              .WithMessage($"Description must not exceed {MaxDescriptionLength} characters.");
        }
    }
}
