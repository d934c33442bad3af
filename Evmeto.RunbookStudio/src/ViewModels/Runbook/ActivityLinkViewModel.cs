/*
 * Wraps an ActivityLink model as the diagram connection between a parent and a child activity. The
 * constructor copies the model's values into reactive properties, then subscribes to each property
 * so that later edits are written back to the model. When the label appears or disappears, the
 * child activity is nudged one unit. The parent id drives a watch on the runbook's elements that
 * mirrors the parent's StrokeColor into StartCapColor. _cleanUp holds that parent watch and is
 * disposed with the view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Media;
using EnsureThat;
using Infragistics.Controls.Charts;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using ReactiveUI;
using DynamicData.Binding;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public sealed class ActivityLinkViewModel : RunbookElementViewModelBase, IActivityLinkViewModel
    {
        private readonly CompositeDisposable _cleanUp;
        /// <summary>
        /// Holds the watch for the current parent; assigning a new Disposable disposes the previous
        /// one, so at most one parent is watched at a time.
        /// </summary>
        private readonly SerialDisposable _parentSelector = new SerialDisposable();
        private readonly IViewModelFactory _viewModelFactory;
        private string _childActivityId;
        private string _childActivityPoint;
        private ConditionalExpression _condition;
        private DiagramConnectionType _connectionType;
        private bool _hasLabel;
        private bool _isConditionEnabled;
        private LinkStreamType _linkStreamType;
        private LinkType _linkType;
        private string _parentActivityId;
        private string _parentActivityPoint;
        private Color? _startCapColor;

        public ActivityLinkViewModel(
            IGraphicalRunbookViewModel runbook,
            ActivityLink model,
            IMessageService messageService,
            IViewModelFactory viewModelFactory) : base(runbook, model, messageService)
        {
            _viewModelFactory = Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

            // Seeding runs with change notifications suppressed, so copying the model's values
            // into the properties raises no PropertyChanged.
            using (SuppressChangeNotifications())
            {
                ChildActivityId = model.ChildActivity;
                ChildActivityPoint = model.ChildActivityPoint;
                ParentActivityId = model.ParentActivity;
                ParentActivityPoint = model.ParentActivityPoint;

                LinkType = model.LinkType;
                LinkStreamType = model.LinkStreamType;
                Condition = model.Condition;
                // Any style other than Straight is shown as Normal. The reverse mapping turns
                // anything not Straight into RightAngle, so Normal is saved as RightAngle once
                // ConnectionType changes.
                ConnectionType = (model.LinkStyle == LinkStyle.Straight)
                    ? DiagramConnectionType.Straight
                    : DiagramConnectionType.Normal;

                // Seeded from the current Label so that RepositionLabel compares against the
                // label's real starting state.
                HasLabel = Label.IsNotNullOrEmpty();
            }

            // Skip(1) drops the value WhenAnyValue emits on subscription, so building the view
            // model never moves the child; only later label edits reach RepositionLabel.
            this.WhenAnyValue(x => x.Label)
                .Skip(1)
                .ThrottleUserInput()
                .Subscribe(RepositionLabel);

            // Each write-back skips its first emission, which is the value just copied from the
            // model; only later edits are written back.
            this.WhenAnyValue(x => x.ChildActivityId)
                .Skip(1)
                .BindTo(Model, x => x.ChildActivity);

            this.WhenAnyValue(x => x.ChildActivityPoint)
                .Skip(1)
                .BindTo(Model, x => x.ChildActivityPoint);

            this.WhenAnyValue(x => x.ParentActivityId)
                .Skip(1)
                .BindTo(Model, x => x.ParentActivity);

            this.WhenAnyValue(x => x.ParentActivityPoint)
                .Skip(1)
                .BindTo(Model, x => x.ParentActivityPoint);

            this.WhenAnyValue(x => x.Condition)
                .Skip(1)
                .Subscribe(x => Model.Condition = x);

            this.WhenAnyValue(x => x.LinkType)
                .Skip(1)
                .BindTo(Model, x => x.LinkType);

            this.WhenAnyValue(x => x.LinkStreamType)
                .Skip(1)
                .BindTo(Model, x => x.LinkStreamType);

            this.WhenAnyValue(x => x.ConnectionType)
                .Skip(1)
                .Select(x => x == DiagramConnectionType.Straight
                        ? LinkStyle.Straight
                        : LinkStyle.RightAngle)
                .BindTo(Model, x => x.LinkStyle);

            // No Skip here, so IsConditionEnabled reflects the seeded condition immediately and
            // tracks every replacement of Condition.
            this.WhenAnyValue(x => x.Condition)
                .Subscribe(x => IsConditionEnabled = x.IsEnabled);

            // No Skip here either, so the colour watch starts for the parent loaded from the
            // model.
            this.WhenAnyValue(x => x.ParentActivityId)
                .Subscribe(SelectParent);

            _cleanUp = new CompositeDisposable(_parentSelector);
        }

        [NoChangeTracking]
        public bool HasLabel
        {
            get => _hasLabel;
            private set => this.RaiseAndSetIfChanged(ref _hasLabel, value);
        }

        [NoChangeTracking]
        public bool IsConditionEnabled
        {
            get => _isConditionEnabled;
            set => this.RaiseAndSetIfChanged(ref _isConditionEnabled, value);
        }

        [NoChangeTracking]
        public Color? StartCapColor
        {
            get => _startCapColor;
            private set => this.RaiseAndSetIfChanged(ref _startCapColor, value);
        }

        public string ChildActivityId 
        {
            get => _childActivityId;
            set => this.RaiseAndSetIfChanged(ref _childActivityId, value);
        }

        public string ChildActivityPoint
        {
            get => _childActivityPoint;
            set => this.RaiseAndSetIfChanged(ref _childActivityPoint, value);
        }

        public ConditionalExpression Condition
        {
            get => _condition;
            set => this.RaiseAndSetIfChanged(ref _condition, value);
        }

        public DiagramConnectionType ConnectionType
        {
            get => _connectionType;
            set => this.RaiseAndSetIfChanged(ref _connectionType, value);
        }

        /// <summary>
        /// An empty or null id returns null without calling Runbook.GetActivity.
        /// </summary>
        public IActivityViewModel GetChild()
        {
            return string.IsNullOrEmpty(ChildActivityId) ? null : Runbook.GetActivity(ChildActivityId);
        }

        public IActivityViewModel GetParent()
        {
            return string.IsNullOrEmpty(_parentActivityId)
                ? null
                : Runbook.GetActivity(ParentActivityId);
        }

        public LinkStreamType LinkStreamType
        {
            get => _linkStreamType;
            set => this.RaiseAndSetIfChanged(ref _linkStreamType, value);
        }

        public LinkType LinkType
        {
            get => _linkType;
            set => this.RaiseAndSetIfChanged(ref _linkType, value);
        }

        public ActivityLink Model => base.Model as ActivityLink;

        public string ParentActivityId 
        {
            get => _parentActivityId;
            set => this.RaiseAndSetIfChanged(ref _parentActivityId, value);
        }

        public string ParentActivityPoint
        {
            get => _parentActivityPoint;
            set => this.RaiseAndSetIfChanged(ref _parentActivityPoint, value);
        }

        /// <summary>
        /// Rewrites references to the renamed activity's output inside the condition. Assigning
        /// Condition then reaches Model through the Condition subscription.
        /// </summary>
        public override void ActivityNameChanged(string oldName, string newName)
        {
            Condition = ConditionalExpressionHelper.UpdateActivityOutputDataSource(Condition, oldName, newName);
        }

        public override IRunbookStudioScreen CreateTaskScreen()
        {
            return _viewModelFactory.CreateTaskViewModel(this);
        }

        /// <summary>
        /// Same pattern as ActivityNameChanged, for renamed runbook parameters used as condition
        /// data sources.
        /// </summary>
        public override void RunbookParameterNameChanged(string oldName, string newName)
        {
            Condition = ConditionalExpressionHelper.UpdateRunbookParameterDataSource(Condition, oldName, newName);
        }
        
        public override string ToString()
        {
            return Label.IfNullOrEmpty(Id);
        }

        /// <summary>
        /// Disposes the parent watch before the base class cleans up.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            _cleanUp?.Dispose();
            base.Dispose(isDisposing);
        }

        protected override void OnRemove()
        {
            Runbook.Remove(this);
        }

        /// <summary>
        /// Compares the old and new label presence. For example, "" to "Yes" gives Offset(0, 1);
        /// "Yes" to "No" causes no move; "No" to "" gives Offset(0, -1). A missing child is skipped
        /// through ?.
        /// </summary>
        private void RepositionLabel(string label)
        {
            // The old value must be read before HasLabel is overwritten on the next line, or both
            // transitions would go undetected.
            var previousHasLabel = HasLabel;
            HasLabel = label.IsNotNullOrEmpty();

            if (!previousHasLabel && label.IsNotNullOrEmpty())
            {
                GetChild()?.Offset(0, 1);
            }

            if (previousHasLabel && label.IsNullOrEmpty())
            {
                GetChild()?.Offset(0, -1);
            }
        }

        /// <summary>
        /// Replaces the current parent watch. An empty id only drops the old watch, so
        /// StartCapColor keeps its last value.
        /// </summary>
        private void SelectParent(string activityId)
        {
            if (activityId.IsNullOrEmpty())
            {
                _parentSelector.Disposable = Disposable.Empty;
                return;
            }

            // Watch emits changes for the element with this id; each change's Current element is
            // observed for StrokeColor, on the main thread. Switch drops the previous element's
            // colour stream when the element is replaced, so only the latest colour is bound.
            _parentSelector.Disposable = Runbook.Elements.Watch(activityId)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Select(change => change.Current.WhenAnyValue(x => x.StrokeColor))
                .Switch()
                .BindTo(this, x => x.StartCapColor);
        }
    }
}
