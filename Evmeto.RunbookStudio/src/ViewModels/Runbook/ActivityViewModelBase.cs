/*
 * Base view model for an activity placed on a graphical runbook. It loads the checkpoint flag,
 * position and name from the Activity model with change notifications suppressed. Later checkpoint
 * and position edits are pushed back into the model, and label renames are reported to the runbook
 * along with the previous name. Questions about the graph, such as parents, children, siblings,
 * links, size and pipelines, are answered by the owning runbook view model, which this class
 * passes itself to.
 */
using FluentValidation.Results;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Validators;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public abstract class ActivityViewModelBase
        : RunbookElementViewModelBase, IActivityViewModel
    {
        private bool _exceptionsToErrors;
        private bool _isCheckpoint;
        private bool _isEnableAllowed;
        private Point _position;
        private string _savedName;

        protected ActivityViewModelBase(IGraphicalRunbookViewModel runbook,
                                        Activity model,
                                        IMessageService messageService)
            : base(runbook, model, messageService)
        {
            // Notifications are suppressed so that loading from the model is not treated as a user
            // edit.
            using (SuppressChangeNotifications())
            {
                IsCheckpoint = model.IsCheckpoint;
                // An activity without a stored position is placed at (0, 0).
                Position = model.Position ?? default(Point);
                // The saved name is the last name reported to the runbook, so each rename can pass
                // the old name alongside the new one.
                _savedName = model.Name;
            }

            // Label changes are throttled before being reported. Skip(1) after the throttle drops
            // the first value that comes through, so the starting label does not trigger a rename.
            this.WhenAnyValue(x => x.Label)
                .ThrottleUserInput()
                .Skip(1)
                .Subscribe(x =>
                {
                    OnLabelChanged(_savedName, x);
                    _savedName = x;
                });

            // Skip(1) keeps the initial value, which was just read from the model, from being
            // written back to it.
            this.WhenAnyValue(x => x.IsCheckpoint)
                .Skip(1)
                .BindTo(Model, x => x.IsCheckpoint);

            // Here the initial value is skipped before throttling, so only moves reach the model,
            // and rapid moves are throttled on the way.
            this.WhenAnyValue(x => x.Position)
                .Skip(1)
                .ThrottleUserInput()
                .BindTo(Model, x => x.Position);
        }

        [NoChangeTracking]
        public Uri Icon { get; set; }

        [NoChangeTracking]
        public string IconToolTip { get; set; }

        [NoChangeTracking]
        public bool IsEnableAllowed
        {
            get => _isEnableAllowed;
            protected set => this.RaiseAndSetIfChanged(ref _isEnableAllowed, value);
        }

        public virtual void AddToFavorites() { }

        public IEnumerable<IActivityViewModel> Children => Runbook.GetChildren(this);

        public bool ExceptionsToErrors
        {
            get => _exceptionsToErrors;
            set => this.RaiseAndSetIfChanged(ref _exceptionsToErrors, value);
        }

        public IEnumerable<IActivityViewModel> GetAncestors()
        {
            return Runbook.GetAncestors(this);
        }

        public virtual LinkType GetDefaultLinkType()
        {
            return LinkType.Pipeline;
        }

        public IEnumerable<IActivityLinkViewModel> GetIncomingLinks()
        {
            return Runbook.GetIncomingLinks(this);
        }

        public IEnumerable<IActivityLinkViewModel> GetOutoingLinks(string connectionPoint = null)
        {
            return Runbook.GetOutgoingLinks(this, connectionPoint);
        }

        public IEnumerable<IActivityViewModel> GetSiblings()
        {
            return Runbook.GetSiblings(this);
        }

        public bool IsCheckpoint
        {
            get => _isCheckpoint;
            set => this.RaiseAndSetIfChanged(ref _isCheckpoint, value);
        }

        public bool IsRoot => Runbook.IsRootActivity(Model);

        public bool HasPipelineFrom(IActivityViewModel ancestor) => Runbook.HasPipelineFrom(ancestor, this);

        public IEnumerable<SmartOutput> ListOutputs()
        {
            var smartActivity = Model as SmartActivity;
            // Only smart activities expose outputs. Every other kind yields an empty sequence.
            return smartActivity == null ? Enumerable.Empty<SmartOutput>() : smartActivity.Design.Outputs;
        }

        public abstract string Name {get;}

        /// <summary>
        /// Hides the base Model with an Activity-typed view. It is null if the base model is not an
        /// Activity.
        /// </summary>
        public new Activity Model => base.Model as Activity;

        public void MoveTo(double x, double y)
        {
            Position = new Point(x, y);
        }

        public void Offset(double offsetX, double offsetY)
        {
            // This is a relative move. For example, position (10, 20) with offset (5, -5) becomes
            // (15, 15), which then reaches the model through the throttled binding.
            Position = new Point(Position.X + offsetX, Position.Y + offsetY);
        }

        public IEnumerable<IActivityViewModel> Parents => Runbook.GetParents(this);

        public Point Position
        {
            get => _position;
            set => this.RaiseAndSetIfChanged(ref _position, value);
        }

        public Size Size => Runbook.GetSize(this);

        public override string ToString() => $"{Label} ({Id})";

        protected virtual void OnLabelChanged(string oldName, string newName)
        {
            // Passes the rename on to the runbook with both names, so it can update activity
            // output data sources.
            Runbook.UpdateActivityOutputDataSources(oldName, newName);
        }

        protected override void OnRemove() => Runbook.Remove(this);
    }
}
