/*
 * Provides the base for activity view models whose activity can repeat. It holds the loop's exit
 * condition, an enabled flag and the delay between iterations, all read from the LoopableActivity
 * model. Later changes to the exit condition and the delay are written back to the model.
 * IsLoopEnabled follows the enabled state of the current exit condition. When an activity or
 * runbook parameter is renamed, the helper rewrites references to it inside the exit condition.
 */
using System;
using System.Reactive.Linq;
using EnsureThat;
using ReactiveUI;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    /// <summary>
    /// Base class for Activity view models which support loops
    /// </summary>
    public abstract class LoopableActivityViewModelBase : ActivityViewModelBase, ILoopableActivityViewModel
    {
        private ConditionalExpression _exitCondition;
        private bool _isLoopEnabled;
        private TimeSpan _loopDelay;

        protected LoopableActivityViewModelBase(IGraphicalRunbookViewModel runbook, LoopableActivity model, IMessageService messageService)
            : base(runbook, model, messageService)
        {
            // Initial values are copied with notifications suppressed. Skip(1) on the
            // subscriptions below also drops the first emission, so the model is not written back
            // with its own values.
            using (SuppressChangeNotifications())
            {
                ExitCondition = Model.LoopExitCondition;
                IsLoopEnabled = ExitCondition.IsEnabled;
                LoopDelay = Model.LoopDelay;
            }

            this.WhenAnyValue(x => x.ExitCondition)
                .Skip(1)
                .Subscribe(OnExitConditionChanged);

            this.WhenAnyValue(x => x.LoopDelay)
                .Skip(1)
                .BindTo(model, x => x.LoopDelay);
        }

        /// <summary>
        /// The model and the flag are updated together. A null condition turns the loop off.
        /// </summary>
        private void OnExitConditionChanged(ConditionalExpression conditionalExpression)
        {
            Model.LoopExitCondition = conditionalExpression;
            IsLoopEnabled = conditionalExpression?.IsEnabled ?? false;
        }

        /// <summary>
        /// This hides the base Model. The as-cast yields null only if the base model is not a
        /// LoopableActivity, which the constructor's parameter type rules out.
        /// </summary>
        public new LoopableActivity Model => base.Model as LoopableActivity;

        public ConditionalExpression ExitCondition
        {
            get => _exitCondition;
            set => this.RaiseAndSetIfChanged(ref _exitCondition, value);
        }

        public bool IsLoopEnabled
        {
            get => _isLoopEnabled;
            set => this.RaiseAndSetIfChanged(ref _isLoopEnabled, value);
        }

        public TimeSpan LoopDelay
        {
            get => _loopDelay;
            set => this.RaiseAndSetIfChanged(ref _loopDelay, value);
        }

        public override void ActivityNameChanged(string oldName, string newName)
        {
            // Assigning ExitCondition goes through OnExitConditionChanged, so the model gets the
            // rewritten condition whenever the helper returns a value that differs from the
            // current one.
            ExitCondition = ConditionalExpressionHelper.UpdateActivityOutputDataSource(ExitCondition, oldName, newName);
        }

        public override void RunbookParameterNameChanged(string oldName, string newName)
        {
            ExitCondition = ConditionalExpressionHelper.UpdateRunbookParameterDataSource(ExitCondition, oldName, newName);
        }
    }
}
