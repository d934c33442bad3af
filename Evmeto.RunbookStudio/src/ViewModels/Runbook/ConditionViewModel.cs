/*
 * Base state shared by condition and group view models: the model, the containing group, layout
 * values set by that group, and a Remove command that does no work itself. The group listening to
 * Remove performs the removal, and it sets Position and IsLast, which decide whether Remove can
 * run.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using EnsureThat;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Models;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public abstract class ConditionViewModel : ReactiveObject
    {
        private ValidationResult _validationResult;
        private int _position;
        private bool _isSelcted;
        private double _anchor;
        private bool _isLast;

        /// <summary>
        /// Root-level form: no Group, and Remove gets no can-execute condition.
        /// </summary>
        protected ConditionViewModel(IGraphicalCondition condition)
        {
            Model = Ensure.Any.IsNotNull(condition, nameof(condition));

            Remove = ReactiveCommand.Create(() => { });
        }

        protected ConditionViewModel(IConditionGroupViewModel containingGroup, IGraphicalCondition condition)
        {
            Group = Ensure.Any.IsNotNull(containingGroup, nameof(containingGroup));
            Model = Ensure.Any.IsNotNull(condition, nameof(condition));

            // Remove is disabled only for the sole condition of a root group: depth 1, position 0
            // and last. Example: a root with two conditions allows removing either, and a nested
            // group's single condition can still be removed.
            IObservable<bool> canExecute = this.WhenAnyValue(x => x.Position, x => x.IsLast,
                                                             (position, isLast) => !(containingGroup.Depth == 1 && position == 0 && isLast));
            Remove = ReactiveCommand.Create(() => { }, canExecute);
        }

        /// <summary>Identifies where the connector leaves the condition</summary>
        public double Anchor
        {
            get => _anchor;
            set => this.RaiseAndSetIfChanged(ref _anchor, value);
        }

        public int Position
        {
            get => _position;
            set => this.RaiseAndSetIfChanged(ref _position, value);
        }

        public IConditionGroupViewModel Group { get; }

        public bool IsLast
        {
            get => _isLast;
            set => this.RaiseAndSetIfChanged(ref _isLast, value);
        }

        public bool IsSelcted
        {
            get => _isSelcted;
            set => this.RaiseAndSetIfChanged(ref _isSelcted, value);
        }

        public IGraphicalCondition Model { get; }

        public ReactiveCommand<Unit, Unit> Remove { get; }

        public ValidationResult ValidationResult
        {
            // Until a result is set, each read returns a new empty result.
            get => _validationResult ?? new ValidationResult();
            protected set => this.RaiseAndSetIfChanged(ref _validationResult, value);
        }
    }
}
