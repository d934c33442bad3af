/*
 * Mirrors a loopable activity's loop settings into bindable properties and writes each user change
 * straight back to the parent activity. The constructor first copies the parent's state into these
 * properties and then subscribes with Skip(1), so the values it has just loaded are not written
 * back. The delay is held as a whole amount plus a unit name: SetLoopDelay splits it when loading,
 * and ToTimeSpan joins it again on each change. The exit condition comes either from throttled
 * script text or from the condition builder dialog, and IsGraphicalCondition decides which of the
 * two owns CodeCondition.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using DynamicData.Kernel;
using EnsureThat;
using Evmeto.IntegrationModule.Common.Extensions;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    /// <summary>
    /// Edits the retry (loop) behavior of an activity: whether it repeats, the delay between runs and
    /// the exit condition, typed as script or built graphically. Like the link condition, every
    /// change replaces the parent's ExitCondition with a new ConditionalExpression.
    /// </summary>
    public class RetryBehaviorViewModel : GroupViewModel
    {
        /// <summary>
        /// ToTimeSpan compares unit names against these strings; any other string, including null,
        /// is treated as seconds.
        /// </summary>
        private const string Seconds = "Seconds";
        private const string Minutes = "Minutes";
        private const string Hours = "Hours";

        private readonly ILoopableActivityViewModel _parent;
        private readonly IDialogService _dialogService;

        /// <summary>
        /// This mirrors the parent's ExitCondition and is never mutated; every edit builds a new
        /// expression and assigns it to both this field and the parent.
        /// </summary>
        private ConditionalExpression _exitCondition;
        private string _codeCondition;
        private bool _isGraphicalCondition;
        private bool _isLoopEnabled;
        private int _loopDelayAmount;
        private string _loopDelayUnits;

        public RetryBehaviorViewModel(ILoopableActivityViewModel parent, IDialogService dialogService, IFileService fileService, IMessageService messageService)
            : base(messageService, "Retry")
        {
            _parent = Ensure.Any.IsNotNull(parent, nameof(parent));
            _dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
            Ensure.Any.IsNotNull(fileService, nameof(fileService));

            Icon = Glyphs.RetryLarge;

            // A parent with no condition gets a fresh enabled one here, but it is only assigned to
            // the parent on the first edit.
            _exitCondition = parent.ExitCondition ?? new ConditionalExpression { IsEnabled = true };
            CodeCondition = _exitCondition.Expression;
            // A condition that has a graphical definition starts in graphical mode, so typed
            // script text is not written back until Reset clears the mode.
            IsGraphicalCondition = _exitCondition.GraphicalCondition.IsNotNull();
            IsLoopEnabled = parent.IsLoopEnabled;
            SetLoopDelay(parent.LoopDelay);

            var isLoopEnabledObs = this.WhenAnyValue(x => x.IsLoopEnabled);
            // Both commands are enabled only while looping is on.
            ShowConditionBuilder = ReactiveCommand.Create(OnShowConditionBuilder, isLoopEnabledObs);
            Reset = ReactiveCommand.Create(OnReset, isLoopEnabledObs);

            this.WhenAnyValue(x => x.IsLoopEnabled).Skip(1).Subscribe(x => _parent.IsLoopEnabled = x);

            // The amount and unit are combined into one TimeSpan, so changing either one sends a
            // single new delay to the parent.
            this.WhenAnyValue(x => x.LoopDelayAmount, x => x.LoopDelayUnits, ToTimeSpan)
                .Skip(1)
                .Subscribe(x => _parent.LoopDelay = x);

            // Text set from the graphical builder is not written back as a plain script condition.
            this.WhenAnyValue(x => x.CodeCondition)
                .Skip(1)
                .ThrottleUserInput()
                .Where(_ => !IsGraphicalCondition)
                .Subscribe(OnCodeConditionChanged);
        }

        public string CodeCondition
        {
            get => _codeCondition;
            set => this.RaiseAndSetIfChanged(ref _codeCondition, value);
        }

        public bool IsGraphicalCondition
        {
            get => _isGraphicalCondition;
            private set => this.RaiseAndSetIfChanged(ref _isGraphicalCondition, value);
        }

        public bool IsLoopEnabled
        {
            get => _isLoopEnabled;
            set => this.RaiseAndSetIfChanged(ref _isLoopEnabled, value);
        }

        public int LoopDelayAmount
        {
            get => _loopDelayAmount;
            set => this.RaiseAndSetIfChanged(ref _loopDelayAmount, value);
        }

        /// <summary>
        /// The unit of <see cref="LoopDelayAmount"/>: Seconds, Minutes or Hours.
        /// </summary>
        public string LoopDelayUnits
        {
            get => _loopDelayUnits;
            set => this.RaiseAndSetIfChanged(ref _loopDelayUnits, value);
        }

        public ReactiveCommand<Unit, Unit> Reset { get; }

        public ReactiveCommand<Unit, Unit> ShowConditionBuilder { get; }

        /// <summary>
        /// The largest whole unit that the delay is a multiple of is shown.
        /// </summary>
        private void SetLoopDelay(TimeSpan delay)
        {
            // Example: 7200 s becomes 2 Hours, 5400 s becomes 90 Minutes and 90 s becomes 90
            // Seconds. A zero delay skips the first two branches and shows 0 Seconds, and any
            // fraction of a second is truncated by the int cast.
            if (delay.Ticks != 0 && delay.Ticks % TimeSpan.TicksPerHour == 0)
            {
                LoopDelayAmount = (int)delay.TotalHours;
                LoopDelayUnits = Hours;
            }
            else if (delay.Ticks != 0 && delay.Ticks % TimeSpan.TicksPerMinute == 0)
            {
                LoopDelayAmount = (int)delay.TotalMinutes;
                LoopDelayUnits = Minutes;
            }
            else
            {
                LoopDelayAmount = (int)delay.TotalSeconds;
                LoopDelayUnits = Seconds;
            }
        }

        private static TimeSpan ToTimeSpan(int amount, string units)
        {
            // The unit names switch on the constants above, which makes this the exact inverse of
            // SetLoopDelay for whole amounts.
            switch (units)
            {
                case Hours:
                    return TimeSpan.FromHours(amount);
                case Minutes:
                    return TimeSpan.FromMinutes(amount);
                default:
                    return TimeSpan.FromSeconds(amount);
            }
        }

        private void OnCodeConditionChanged(string code)
        {
            // Each throttled edit replaces the held expression with a new one built from the typed
            // text.
            _exitCondition = new ConditionalExpression(code, true);
            _parent.ExitCondition = _exitCondition;
        }

        private void OnReset()
        {
            // Clearing the flag hands the condition back to script editing, so typed text is
            // written to the parent again.
            IsGraphicalCondition = false;
            CodeCondition = string.Empty;

            _exitCondition = new ConditionalExpression { IsEnabled = true };
            _parent.ExitCondition = _exitCondition;
        }

        /// <summary>
        /// The builder opens on the existing graphical definition, or on a new comparison when there
        /// is none; a cancelled dialog leaves the condition untouched.
        /// </summary>
        private void OnShowConditionBuilder()
        {
            IGraphicalCondition graphicalCondition = _exitCondition.GraphicalCondition ?? new GraphicalComparisonCondition();

            // An empty Optional means the dialog was cancelled.
            Optional<IGraphicalCondition> result = _dialogService.ShowExitConditionBuilder(_parent, graphicalCondition);

            if (!result.HasValue)
            {
                return;
            }

            // Set before the generated text so the throttled script handler filters it out.
            IsGraphicalCondition = true;

            // The script text is generated from the returned definition, so the graphical
            // definition and the text stay consistent.
            var expression = PowerShellConditionGenerator.Generate(result.Value);

            _exitCondition = new ConditionalExpression
            {
                GraphicalCondition = result.Value,
                Expression = expression,
                IsEnabled = true
            };
            // The parent receives the complete expression before CodeCondition changes.
            _parent.ExitCondition = _exitCondition;

            CodeCondition = expression;
        }
    }
}
