/*
 * Backs the graphical runbook editor by keeping the runbook model and three DynamicData caches
 * keyed by Id (elements, parameters and output types) in step. Every edit is written to the
 * runbook model first and then to the matching cache. The element cache is turned into view models
 * and split into the Activities and Links collections, which are bound on the main thread.
 * Selection feeds ActiveElement, and ActiveElement in turn decides which commands are enabled.
 * Graph queries (parents, children, ancestors, roots, leaves) read the Links collection, and the
 * commands cover inserting activities, arranging, enabling or disabling, the clipboard and
 * screenshots.
 */
using EnsureThat;
using FluentValidation.Results;
using Infragistics.Controls.Menus;
using Evmeto.RunbookStudio.Common.Exceptions;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Extensions;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Serialization;
using Evmeto.RunbookStudio.Validators;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using ReactiveUI;
using DynamicData.Kernel;
using static MoreLinq.Extensions.ForEachExtension;
using static MoreLinq.Extensions.DistinctByExtension;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Controls;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public class GraphicalRunbookViewModel : RunbookViewModelBase, IGraphicalRunbookViewModel
    {
        /// <summary>
        /// Static, so every instance shares one validator, which OnValidate runs against the whole
        /// runbook.
        /// </summary>
        private static readonly GraphicalRunbookValidator Validator = new GraphicalRunbookValidator();
        /// <summary>
        /// Static, so the clipboard contents are shared by all graphical runbook view models:
        /// elements copied in one runbook can be pasted into another, and IsPasteAllowed in every
        /// instance follows the same cache.
        /// </summary>
        private static readonly CopyPasteHelper CopyPasteHelper = new CopyPasteHelper();
        /// <summary>
        /// Collects the caches and subscriptions created in the constructor so that Dispose(bool)
        /// can release them together.
        /// </summary>
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();
        /// <summary>
        /// Holds only the activity view models, filtered out of Elements; it feeds the Activities
        /// collection bound in the constructor.
        /// </summary>
        private readonly IObservableCache<IActivityViewModel, string> _activities;
        private readonly IDiscoveryService _discoveryService;
        /// <summary>
        /// Holds the one pending "select when loaded" subscription; assigning a new one disposes
        /// the previous one, so only the latest added element gets selected.
        /// </summary>
        private readonly SerialDisposable _autoSelector = new SerialDisposable();
        /// <summary>
        /// Source of truth for the canvas: both activity and link models, keyed by Id. An
        /// AddOrUpdate with an existing Id replaces that entry rather than adding a second one.
        /// </summary>
        private readonly SourceCache<RunbookElement, string> _elements;
        private readonly GraphicalRunbookIconFinder _iconFinder;
        /// <summary>
        /// These helpers turn observables into read-only properties; their Value is the most recent
        /// value the observable produced.
        /// </summary>
        private readonly ObservableAsPropertyHelper<bool> _isDisableAllowed;
        private readonly ObservableAsPropertyHelper<bool> _isEnableAllowed;
        private readonly ObservableAsPropertyHelper<bool> _isPasteAllowed;
        /// <summary>
        /// Link view models bound on the main thread from Elements; every graph query in this class
        /// (GetChildren, GetParents, GetLeafActivities and so on) reads this collection.
        /// </summary>
        private readonly ReadOnlyObservableCollection<IActivityLinkViewModel> _links;
        private readonly SourceCache<RunbookOutput, string> _outputs;
        private readonly SourceCache<RunbookParameter, string> _parameters;
        private readonly IUserOptions _userOptions;
        private IRunbookElementViewModel _activeElement;
        private string _displayName;
        private bool _isCavasLoaded;
        /// <summary>
        /// Current canvas selection as raw objects; ActiveElement is derived from it and is set
        /// only when exactly one element is selected.
        /// </summary>
        private object[] _selectedElements;
        private IGraphicalRunbookView _view;
        /// <summary>
        /// Starts empty and is filled from the view in OnDeactivate.
        /// </summary>
        private Rect _windowRect = Rect.Empty;
        public GraphicalRunbookViewModel(
           IGraphicalRunbook runbook,
           IUserOptions userOptions,
           IAzureService azureService,
           IDialogService dialogService,
           IDiscoveryService discoveryService,
           IFileService fileService,
           IMessageService messageService,
           IRunbookSerializer runbookSerializer,
           IViewModelFactory viewModelFactory) : base(
            runbook,
            azureService,
            dialogService,
            discoveryService,
            fileService,
            messageService,
            runbookSerializer,
            viewModelFactory
            )
        {
            // Both helpers throw on null, so a view model is never built without user options or a
            // discovery service.
            _userOptions = Ensure.Any.IsNotNull(userOptions, nameof(userOptions));
            _discoveryService = EnsureArg.IsNotNull(discoveryService, nameof(discoveryService));

            _iconFinder = new GraphicalRunbookIconFinder(discoveryService, fileService);
            IsPointerEnabled = true;
            ZoomLevel = 1;

            // The cache is filled from the runbook model before any pipeline connects, so the
            // first change set delivered to Elements already holds every existing activity and
            // link.
            _elements = new SourceCache<RunbookElement, string>(x => x.Id);
            _elements.AddOrUpdate(runbook.Activities);
            _elements.AddOrUpdate(runbook.Links);
            _elements.DisposeWith(_cleanUp);

            // Each model is turned into a view model by the factory, with this instance passed in
            // as the owner; replacing a model under the same Id produces a new view model.
            Elements = _elements
                .Connect()
                .Transform(x => viewModelFactory.CreateRunbookElementViewModel(this, x))
                .AsObservableCache()
                .DisposeWith(_cleanUp);

            _parameters = new SourceCache<RunbookParameter, string>(x => x.Id);
            _parameters.AddOrUpdate(runbook.Parameters);
            _parameters.DisposeWith(_cleanUp);

            Parameters = _parameters
                .AsObservableCache()
                .DisposeWith(_cleanUp);

            _outputs = new SourceCache<RunbookOutput, string>(x => x.Id);
            _outputs.AddOrUpdate(runbook.OutputTypes);
            _outputs.DisposeWith(_cleanUp);

            OutputTypes = _outputs
                .AsObservableCache()
                .DisposeWith(_cleanUp);

            // Narrows Elements down to activities with a type filter and a cast, and keeps the
            // result as its own cache for the binding below.
            _activities = Elements
                .Connect(x => x is IActivityViewModel)
                .Transform(x => x as IActivityViewModel)
                .AsObservableCache()
                .DisposeWith(_cleanUp);

            // Changes reach the bound collection through the main thread scheduler, so Activities
            // can trail the caches for a moment. DisposeMany disposes an activity view model when
            // it leaves the cache.
            _activities
                .Connect()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out var activities)
                .DisposeMany()
                .Subscribe()
                .DisposeWith(_cleanUp);

            Activities = activities;

            // Same pattern as for activities, but for links. Only the bound collection is kept,
            // with no intermediate cache.
            Elements
                .Connect(x => x is IActivityLinkViewModel)
                .Transform(x => x as IActivityLinkViewModel)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out var links)
                .DisposeMany()
                .Subscribe()
                .DisposeWith(_cleanUp);

            _links = links;

            // Each change set, including those raised when an activity's Refresh emits, rebuilds
            // one merged stream of all Refresh observables. Switch drops the previous stream, so
            // activities that have been removed stop triggering validation. Any Refresh result
            // then revalidates the runbook.
            Activities
                .ToObservableChangeSet()
                .AutoRefreshOnObservable(x => x.Refresh)
                .Select(_ => WhenAnyActivityRefreshed())
                .Switch()
                .Subscribe(_ => OnValidate())
                .DisposeWith(_cleanUp);

            // Label edits are throttled, and then the renamed activity is re-aligned, since a new
            // label can change its size on the canvas.
            Activities
                .ToObservableChangeSet()
                .WhenPropertyChanged(x => x.Label)
                .ThrottleUserInput()
                .Subscribe(x => ArrangementHelper.AutoAlign(x.Sender))
                .DisposeWith(_cleanUp);

            // Single selection gives the selected element as ActiveElement; zero, several or null
            // gives null. For example, selecting an activity and a link together clears
            // ActiveElement.
            this.WhenAnyValue(x => x.SelectedElements)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Select(x => (x?.Length == 1) ? x[0] as IRunbookElementViewModel : null)
                .BindTo(this, x => x.ActiveElement);

            // Recomputed whenever ActiveElement changes, using the reachability rules in
            // CanEnableElement.
            _isEnableAllowed = this.WhenAnyValue(x => x.ActiveElement)
                .Select(CanEnableElement)
                .ToProperty(this, x => x.IsEnableAllowed);

            // Watches both the element and its IsEnabled flag, so Disable becomes available again
            // as soon as the active element is re-enabled.
            _isDisableAllowed = this.WhenAnyValue(x => x.ActiveElement, x => x.ActiveElement.IsEnabled, (element, isEnabled) => element != null && isEnabled)
                .ToProperty(this, x => x.IsDisableAllowed);

            // True while the shared clipboard cache holds at least one element; drives the Paste
            // command's can-execute.
            _isPasteAllowed = CopyPasteHelper.Elements
                .Connect()
                .ForAggregation()
                .Any()
                .ToProperty(this, x => x.IsPasteAllowed)
                .DisposeWith(_cleanUp);

            // Lazy loading: after the active element settles, one that is not yet loaded has its
            // Refresh command invoked, but only while this document is active.
            this.WhenAnyValue(x => x.ActiveElement)
                .ThrottleUserInput()
                .Where(x => IsActive && x != null && !x.IsLoaded)
                .Select(_ => Unit.Default)
                .InvokeCommand(this, x => x.ActiveElement.Refresh);

            // Changes made while the document is inactive are ignored here, so the task pane and
            // the recently-used list are not touched for background tabs.
            this.WhenAnyValue(x => x.ActiveElement)
                .Where(_ => IsActive)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => OnActiveElementChanged());

            AddGetCertificateActivity = ReactiveCommand.Create<CertificateAsset>(OnAddGetCertificateActivity);
            AddGetConnectionActivity = ReactiveCommand.Create<ConnectionAsset>(OnAddGetConnectionActivity);
            AddGetCredentialActivity = ReactiveCommand.Create<CredentialAsset>(OnAddGetCredentialActivity);
            AddGetVariableActivity = ReactiveCommand.Create<VariableAsset>(OnAddGetVariableActivity);
            AddFavoriteActivity = ReactiveCommand.Create<FavoriteActivity>(OnAddFavoriteActivity);
            AddRunbookActivity = ReactiveCommand.Create<RunbookAsset>(OnAddRunbookActivity);

            AddJunctionActivity = ReactiveCommand.Create(OnAddJunctionActivity);
            AddInputParameter = ReactiveCommand.Create(OnAddInputParameter);
            AddCodeActivity = ReactiveCommand.Create(OnAddCodeActivity);

            AddFavorite = ReactiveCommand.Create(OnAddToFavorites);

            // True only when at least one element is selected. A null selection gives null > 0,
            // which is false, so the arrange and clipboard commands start out disabled.
            var selectionChanged = this.WhenAnyValue(x => x.SelectedElements)
                .Select(x => x?.Length > 0);

            DistributeHorizontally = ReactiveCommand.Create(OnDistributeHorizontally, selectionChanged);
            DistributeVertically = ReactiveCommand.Create(OnDistributeVertically, selectionChanged);
            AlignTop = ReactiveCommand.Create(OnAlignTop, selectionChanged);
            AlignMiddle = ReactiveCommand.Create(OnAlignMiddle, selectionChanged);
            AlignBottom = ReactiveCommand.Create(OnAlignBottom, selectionChanged);
            AlignLeft = ReactiveCommand.Create(OnAlignLeft, selectionChanged);
            AlignCenter = ReactiveCommand.Create(OnAlignCenter, selectionChanged);
            AlignRight = ReactiveCommand.Create(OnAlignRight, selectionChanged);
            // AutoAlign has no can-execute condition because it arranges the whole runbook, not
            // the selection.
            AutoAlign = ReactiveCommand.Create(OnAutoAlign);

            var enableExecute = this.WhenAnyValue(x => x.IsEnableAllowed);
            Enable = ReactiveCommand.Create(OnEnableActiveElement, enableExecute);

            var disableExecute = this.WhenAnyValue(x => x.IsDisableAllowed);
            Disable = ReactiveCommand.Create(OnDisableActivities, disableExecute);

            // Delete is built from a task because each element is removed by awaiting its own
            // Remove command.
            Delete = ReactiveCommand.CreateFromTask(OnDeleteSelected, selectionChanged);
            Copy = ReactiveCommand.Create(OnCopySelected, selectionChanged);
            Cut = ReactiveCommand.Create(OnCut, selectionChanged);
            Paste = CreatePasteCommand();

            ScaleToFit = ReactiveCommand.Create(OnScaleToFit);
            SelectAll = ReactiveCommand.Create(OnSelectAll);
            ViewCode = ReactiveCommand.Create(OnViewCode);

            ScreenShotToFile = ReactiveCommand.Create<FrameworkElement>(OnScreenShotToFile);
            ScreenShotToClipboard = ReactiveCommand.Create<FrameworkElement>(OnScreenShotToClipboard);

            // Registered last so that the pending auto-selection is dropped with the other
            // subscriptions on dispose.
            _autoSelector.DisposeWith(_cleanUp);
        }
        [NoChangeTracking]
        public bool IsCanvasLoaded
        {
            get => _isCavasLoaded;
            set => this.RaiseAndSetIfChanged(ref _isCavasLoaded, value);
        }
        public ReactiveCommand<Unit, Unit> AddCodeActivity { get; }
        public ReactiveCommand<Unit, Unit> AddFavorite { get; }
        public ReactiveCommand<FavoriteActivity, Unit> AddFavoriteActivity { get; }
        public ReactiveCommand<CertificateAsset, Unit> AddGetCertificateActivity { get; }
        public ReactiveCommand<ConnectionAsset, Unit> AddGetConnectionActivity { get; }
        public ReactiveCommand<CredentialAsset, Unit> AddGetCredentialActivity { get; }
        public ReactiveCommand<VariableAsset, Unit> AddGetVariableActivity { get; }
        public ReactiveCommand<Unit, Unit> AddInputParameter { get; }
        public ReactiveCommand<Unit, Unit> AddJunctionActivity { get; }
        public ReactiveCommand<RunbookAsset, Unit> AddRunbookActivity { get; }
        public ReactiveCommand<Unit, Unit> AlignBottom { get; }
        public ReactiveCommand<Unit, Unit> AlignCenter { get; }
        public ReactiveCommand<Unit, Unit> AlignLeft { get; }
        public ReactiveCommand<Unit, Unit> AlignMiddle { get; }
        public ReactiveCommand<Unit, Unit> AlignRight { get; }
        public ReactiveCommand<Unit, Unit> AlignTop { get; }
        public ReactiveCommand<Unit, Unit> AutoAlign { get; }
        public ReactiveCommand<Unit, Unit> Disable { get; }
        public ReactiveCommand<Unit, Unit> DistributeHorizontally { get; }
        public ReactiveCommand<Unit, Unit> DistributeVertically { get; }
        public ReactiveCommand<Unit, Unit> Enable { get; }
        [NoChangeTracking]
        public bool IsDisableAllowed { get => _isDisableAllowed.Value; }
        public ReactiveCommand<FrameworkElement, Unit> ScreenShotToClipboard { get; }
        public ReactiveCommand<FrameworkElement, Unit> ScreenShotToFile { get; }
        internal IGraphicalRunbookView View
        {
            get => _view;
            set => this.RaiseAndSetIfChanged(ref _view, value);
        }
        public ReactiveCommand<Unit, Unit> ViewCode { get; }
        [NoChangeTracking]
        public Rect WindowRect
        {
            get => _windowRect;
            set => this.RaiseAndSetIfChanged(ref _windowRect, value);
        }
        /// <summary>
        /// Clears this view model's flag and then resets change tracking on every activity and link
        /// view model.
        /// </summary>
        public override void AcceptChanges()
        {
            IsChanged = false;
            Activities.AcceptChanges();
            Links.AcceptChanges();
        }
        public override ReactiveCommand<Unit, Unit> Copy { get; }
        public override ReactiveCommand<Unit, Unit> Cut { get; }
        public override ReactiveCommand<Unit, Unit> Delete { get; }
        public override ReactiveCommand<Unit, Unit> ScaleToFit { get; }
        public override ReactiveCommand<Unit, Unit> SelectAll { get; }
        [NoChangeTracking]
        public IRunbookElementViewModel ActiveElement
        {
            get => _activeElement;
            set => this.RaiseAndSetIfChanged(ref _activeElement, value);
        }
        public ReadOnlyObservableCollection<IActivityViewModel> Activities { get; }
        /// <summary>
        /// Fills in the link's stroke colour from the user options through IfNullOrEmpty. It then
        /// writes to the runbook model before the cache, so the view model created for the link
        /// sees the updated model.
        /// </summary>
        public void AddOrUpdate(ActivityLink link)
        {
            Ensure.Any.IsNotNull(link, nameof(link));
            link.StrokeColor = link.StrokeColor.IfNullOrEmpty(_userOptions.LinkStrokeColor);
            Runbook.AddOrUpdate(link);
            _elements.AddOrUpdate(link);
            MarkChanged();
        }
        /// <summary>
        /// Keeps the runbook model and the parameter cache in step; a parameter with an existing Id
        /// replaces the cached entry.
        /// </summary>
        public void AddOrUpdate(RunbookParameter parameter)
        {
            Ensure.Any.IsNotNull(parameter);
            Runbook.AddOrUpdate(parameter);
            _parameters.AddOrUpdate(parameter);
            MarkChanged();
        }
        /// <summary>
        /// Same model-then-cache order as the parameter overload, applied to output types.
        /// </summary>
        public void AddOrUpdate(RunbookOutput output)
        {
            Ensure.Any.IsNotNull(output, nameof(output));
            Runbook.AddOrUpdate(output);
            _outputs.AddOrUpdate(output);
            MarkChanged();
        }
        /// <summary>
        /// Asks discovery for the modules this runbook uses that are not supported and throws one
        /// exception listing all of them, so a caller can refuse to open or run the runbook.
        /// </summary>
        public void CheckForUnsupportedModules()
        {
            var unsupportedModules = _discoveryService.ListUnsupportedModules(Runbook).ToList();

            if (unsupportedModules.Any())
            {
                throw ExceptionFactory.RunbookDependencyNotFoundException(unsupportedModules);
            }
        }

        /// <summary>
        /// Builds a link that takes its colour and default link type from the parent activity. A
        /// link the runbook rejects is dropped silently, with nothing added and the selection
        /// unchanged.
        /// </summary>
        public void CreateActivityLink(IActivityViewModel parentActivity, IActivityViewModel childActivity, string parentActivityPoint, string childActivityPoint)
        {
            Ensure.Any.IsNotNull(parentActivity, nameof(parentActivity));
            var activityLink = new ActivityLink
            {
                ParentActivity = parentActivity?.Id,
                ParentActivityPoint = parentActivityPoint,
                ChildActivity = childActivity?.Id,
                ChildActivityPoint = childActivityPoint,
                StrokeColor = parentActivity.StrokeColor.ToString(),
                LinkType = parentActivity.GetDefaultLinkType()
            };

            if (!Runbook.IsValidLink(activityLink))
            {
                return;
            }

            // The link is added first and selected afterwards, because SelectWhenLoaded waits for
            // its view model to appear in Elements.
            AddOrUpdate(activityLink);
            SelectWhenLoaded(activityLink);
        }

        public IObservableCache<IRunbookElementViewModel, string> Elements { get; }

        /// <summary>
        /// Exact, case-sensitive match on the label; returns null when no activity has that label.
        /// </summary>
        public IActivityViewModel FindActivityByLabel(string label)
        {
            Ensure.String.IsNotNullOrEmpty(label, nameof(label));
            return Activities.FirstOrDefault(x => x.Label.Equals(label, StringComparison.Ordinal));
        }
        /// <summary>
        /// Returns null both when the id is unknown and when it belongs to a link.
        /// </summary>
        public IActivityViewModel GetActivity(string id)
        {
            EnsureArg.IsNotNullOrEmpty(id, nameof(id));
            return GetElement(id) as IActivityViewModel;
        }
        /// <summary>
        /// Maps each ancestor model back to its view model with First, which throws if a model has
        /// no view model in Activities yet.
        /// </summary>
        public IEnumerable<IActivityViewModel> GetAncestors(IActivityViewModel activity)
        {
            Ensure.Any.IsNotNull(activity, nameof(activity));
            return Runbook.FindAncestors(activity.Model)
                .Select(model => Activities.First(x => x.Model == model));
        }
        /// <summary>
        /// Only links leaving the parent's "Bottom" connection point count, matched with an exact
        /// string comparison; null link entries are skipped.
        /// </summary>
        public IEnumerable<IActivityViewModel> GetBottomChildren(IActivityViewModel activity)
        {
            Ensure.Any.IsNotNull(activity, nameof(activity));
            return Links
                .Where(x => x != null && x.ParentActivityPoint.Equals("Bottom") && x.ParentActivityId == activity.Id)
                .Select(link => link.GetChild());
        }
        /// <summary>
        /// Each link leaving the activity gives its child; an activity linked twice to the same
        /// child appears twice.
        /// </summary>
        public IEnumerable<IActivityViewModel> GetChildren(IActivityViewModel activity)
        {
            Ensure.Any.IsNotNull(activity, nameof(activity));
            return Links
                .Where(x => x.ParentActivityId.Equals(activity.Id, StringComparison.Ordinal))
                .Select(link => GetActivity(link.ChildActivityId));
        }
        /// <summary>
        /// Same model-to-view-model mapping as GetAncestors, so it can also throw on a model that
        /// is not yet bound.
        /// </summary>
        public IEnumerable<IActivityViewModel> GetDescendants(IActivityViewModel activity)
        {
            Ensure.Any.IsNotNull(activity, nameof(activity));
            return Runbook.FindDescendants(activity.Model)
                .Select(model => Activities.First(x => x.Model == model));
        }
        public Uri GetIconUrl(IActivityViewModel activity)
        {
            return _iconFinder.GetIconUrl(activity);
        }
        /// <summary>
        /// Incoming links come first, then outgoing ones; a link from an activity back to itself
        /// appears in both.
        /// </summary>
        public IEnumerable<IActivityLinkViewModel> GetLinks(IActivityViewModel activity)
        {
            Ensure.Any.IsNotNull(activity, nameof(activity));
            return GetIncomingLinks(activity).Concat(GetOutgoingLinks(activity));
        }
        public IEnumerable<IActivityLinkViewModel> GetIncomingLinks(IActivityViewModel activity)
        {
            Ensure.Any.IsNotNull(activity, nameof(activity));
            return Links.Where(x => x.ChildActivityId.Equals(activity.Id, StringComparison.Ordinal));
        }
        /// <summary>
        /// A leaf is any activity that is the parent of no link. For A→B and B→C, only C is a leaf.
        /// </summary>
        public IEnumerable<IActivityViewModel> GetLeafActivities()
        {
            var parentNodes = Links.Select(x => x.ParentActivityId).Distinct().ToList();
            return Activities.Where(x => !parentNodes.Contains(x.Id));
        }
        /// <summary>
        /// Returns null both when the id is unknown and when it belongs to an activity.
        /// </summary>
        public IActivityLinkViewModel GetLink(string id)
        {
            EnsureArg.IsNotNullOrEmpty(id, nameof(id));
            return GetElement(id) as IActivityLinkViewModel;
        }
        /// <summary>
        /// With no connection point every outgoing link is returned. Otherwise only links whose
        /// parent point matches, ignoring case, are returned: for example "bottom" matches
        /// "Bottom".
        /// </summary>
        public IEnumerable<IActivityLinkViewModel> GetOutgoingLinks(IActivityViewModel activity, string connectionPoint = null)
        {
            var links = Links.Where(x => x.ParentActivityId.Equals(activity.Id, StringComparison.OrdinalIgnoreCase));
            if (string.IsNullOrEmpty(connectionPoint))
            {
                return links;
            }
            return links.Where(x => connectionPoint.Equals(x.ParentActivityPoint, StringComparison.CurrentCultureIgnoreCase));
        }
        /// <summary>
        /// Each incoming link gives its parent activity, looked up by id through the element cache.
        /// </summary>
        public IEnumerable<IActivityViewModel> GetParents(IActivityViewModel activity)
        {
            Ensure.Any.IsNotNull(activity, nameof(activity));
            return Links
                .Where(x => x.ChildActivityId.Equals(activity.Id, StringComparison.Ordinal))
                .Select(link => GetActivity(link.ParentActivityId));
        }
        /// <summary>
        /// A root is any activity that is the child of no link. For A→B and C→B, both A and C are
        /// roots.
        /// </summary>
        public IEnumerable<IActivityViewModel> GetRootActivities()
        {
            var childActivities = Links
                .Select(x => x.GetChild())
                .Select(x => x.Id).ToHashSet();

            return Activities.Where(activity => !childActivities.Contains(activity.Id));
        }
        /// <summary>
        /// Deferred iterator, so it reads the links only when enumerated. A sibling that shares two
        /// parents with the activity is yielded once per shared parent.
        /// </summary>
        public IEnumerable<IActivityViewModel> GetSiblings(IActivityViewModel activity)
        {
            Ensure.Any.IsNotNull(activity, nameof(activity));
            foreach (var parent in activity.Parents)
            {
                foreach (var sibling in GetChildren(parent))
                {
                    if (sibling != activity)
                    {
                        yield return sibling;
                    }
                }
            }
        }
        /// <summary>
        /// The size comes from the attached view, not from the model.
        /// </summary>
        public Size GetSize(IActivityViewModel activity)
        {
            Ensure.Any.IsNotNull(activity, nameof(activity));
            return View.GetSize(activity);
        }
        /// <summary>
        /// Delegates to the runbook model using the two activities' models.
        /// </summary>
        public bool HasPipelineFrom(IActivityViewModel ancestor, IActivityViewModel descendant)
        {
            Ensure.Any.IsNotNull(ancestor, nameof(ancestor));
            Ensure.Any.IsNotNull(descendant, nameof(descendant));

            return Runbook.HasPipelineFrom(ancestor.Model, descendant.Model);

        }
        [NoChangeTracking]
        public bool IsEnableAllowed { get => _isEnableAllowed.Value; }
        public bool IsErrorHandler(IActivityViewModel activity)
        {
            Ensure.Any.IsNotNull(activity, nameof(activity));
            return Runbook.IsErrorHandler(activity.Model);
        }
        [NoChangeTracking]
        public bool IsPasteAllowed { get => _isPasteAllowed.Value; }
        /// <summary>
        /// Takes a model rather than a view model and passes it straight to the runbook.
        /// </summary>
        public bool IsRootActivity(Activity activity)
        {
            return Runbook.IsRootActivity(activity);
        }
        public bool IsValidLink(IActivityLinkViewModel link)
        {
            Ensure.Any.IsNotNull(link, nameof(link));
            return Runbook.IsValidLink(link.Model);
        }
        public ReadOnlyObservableCollection<IActivityLinkViewModel> Links
        {
            get => _links;
        }

        public IObservableCache<RunbookOutput, string> OutputTypes { get; }
        public IObservableCache<RunbookParameter, string> Parameters { get; }
        public void Remove(RunbookParameter parameter)
        {
            Ensure.Any.IsNotNull(parameter);
            Runbook.RemoveParameter(parameter);
            _parameters.Remove(parameter);
            MarkChanged();
        }
        public void Remove(RunbookOutput output)
        {
            Ensure.Any.IsNotNull(output, nameof(output));
            Runbook.RemoveOutput(output);
            _outputs.Remove(output);
            MarkChanged();
        }
        /// <summary>
        /// Clears the selection when the activity being removed is the active one, so no binding
        /// keeps pointing at a removed view model.
        /// </summary>
        public void Remove(IActivityViewModel activity)
        {
            EnsureArg.IsNotNull(activity, nameof(activity));

            if (activity == ActiveElement)
            {
                ActiveElement = null;
                SelectedElements = Array.Empty<object>();
            }

            // Removing the activity will not remove the links from it, so need to do it explicitly.
            foreach (var link in GetLinks(activity).ToList())
            {
                Remove(link);
            }

            // The model is updated before the cache, following the same order as the add methods.
            Runbook.RemoveActivity(activity.Model);
            _elements.Remove(activity.Model);
            MarkChanged();
        }
        /// <summary>
        /// Goes through the per-element overload, so every element goes through the same clean-up
        /// as a single removal.
        /// </summary>
        public void Remove(IEnumerable<IRunbookElementViewModel> elements)
        {
            Ensure.Any.IsNotNull(elements, nameof(elements));
            foreach (var element in elements)
            {
                Remove(element);
            }
        }
        /// <summary>
        /// Returns false, and changes nothing, for element kinds that are neither activities nor
        /// links.
        /// </summary>
        public bool Remove(IRunbookElementViewModel element)
        {
            if (element is IActivityViewModel activity)
            {
                Remove(activity);
                return true;
            }

            if (element is IActivityLinkViewModel link)
            {
                Remove(link);
                return true;
            }

            return false;
        }
        /// <summary>
        /// Like activity removal, this clears the selection if the link is the active element
        /// before it is removed from the model and the cache.
        /// </summary>
        public void Remove(IActivityLinkViewModel link)
        {
            EnsureArg.IsNotNull(link);

            if (link == ActiveElement)
            {
                ActiveElement = null;
                SelectedElements = Array.Empty<object>();
            }

            Runbook.Remove(link.Model);
            _elements.Remove(link.Model);
            MarkChanged();
        }
        public IGraphicalRunbook Runbook
        {
            get => base.Runbook as IGraphicalRunbook;
        }
        /// <summary>
        /// Copies the elements into a new object array; passing none clears the selection.
        /// </summary>
        public void SelectElements(params IRunbookElementViewModel[] elements)
        {
            SelectedElements = elements.ToArray<object>();
        }
        /// <summary>
        /// Tells every element, links included, that an activity was renamed, so each can rewrite
        /// its references to the old name.
        /// </summary>
        public void UpdateActivityOutputDataSources(string oldName, string newName)
        {
            foreach (var element in Elements.Items)
            {
                element.ActivityNameChanged(oldName, newName);
            }
        }
        /// <summary>
        /// Rebuilds the "Insert" submenu on every call by clearing it first. The Code, Junction,
        /// favourites and recently-used entries are always present. The Azure asset submenus are
        /// added only when an automation account is active.
        /// </summary>
        public void UpdateContextMenu(XamContextMenu contextMenu)
        {
            var builder = new ContextMenuBuilder(contextMenu);

            var addActivityMenu = builder["Insert"];
            addActivityMenu.Clear();
            addActivityMenu.AddMenuItem("Code").WithCommand(AddCodeActivity);
            addActivityMenu.AddMenuItem("Junction").WithCommand(AddJunctionActivity);
            addActivityMenu.AddSeparator();

            // Favorites
            var favorites = _discoveryService.Favorites.ListFavorities()
                .OrderBy(x => x.CommandName)
                .ToList();

            // Each list below gets a disabled "(None)" entry when it is empty, so its submenu is
            // never blank.
            var favoritesMenu = addActivityMenu.AddMenuItem("Favorite");
            if (favorites.Any())
            {
                foreach (FavoriteActivity favorite in favorites)
                {
                    favoritesMenu.AddMenuItem(favorite.CommandName)
                        .WithCommand(AddFavoriteActivity)
                        .WithCommandParameter(favorite);
                }
            }
            else
            {
                favoritesMenu.AddMenuItem("(None)").Enabled(false);
            }

            // Recently Used
            var recentlyUsedActivities = _discoveryService.RecentActivities.Items
                .ToList()
                .OrderBy(x => x.CommandName)
                .ToList();

            var recentlyUsedMenu = addActivityMenu.AddMenuItem("Recently used");
            if (recentlyUsedActivities.Any())
            {
                foreach (FavoriteActivity favorite in recentlyUsedActivities)
                {
                    recentlyUsedMenu.AddMenuItem(favorite.CommandName)
                        .WithCommand(AddFavoriteActivity)
                        .WithCommandParameter(favorite);
                }
            }
            else
            {
                recentlyUsedMenu.AddMenuItem("(None)").Enabled(false);
            }

            // Without an active automation account there are no assets to list, so the menu ends
            // after the recently-used entries.
            var automationAccount = AzureService.ActiveAutomationAccount;
            if (automationAccount == null)
            {
                return;
            }

            addActivityMenu.AddSeparator();

            // CanAddRunbook filters the runbooks to those that can be embedded in this one.
            var runbooks = AzureService.ListAssets<RunbookAsset>(automationAccount)
                .Where(CanAddRunbook)
                .OrderBy(x => x.Name)
                .ToList();

            var runbooksMenu = addActivityMenu.AddMenuItem("Runbook");
            if (runbooks.Any())
            {
                foreach (RunbookAsset runbook in runbooks)
                {
                    runbooksMenu.AddMenuItem(runbook.Name)
                        .WithCommand(AddRunbookActivity)
                        .WithCommandParameter(runbook);
                }
            }
            else
            {
                runbooksMenu.AddMenuItem("(None)").Enabled(false);
            }

            addActivityMenu.AddSeparator();

            // Certificates
            var certificateQuery = AzureService.ListAssets<CertificateAsset>(automationAccount)
                .OrderBy(x => x.Name)
                .ToList();

            var certificatesMenu = addActivityMenu.AddMenuItem("Certificate");
            if (certificateQuery.Any())
            {
                foreach (CertificateAsset certificate in certificateQuery)
                {
                    certificatesMenu.AddMenuItem(certificate.Name)
                        .WithCommand(AddGetCertificateActivity)
                        .WithCommandParameter(certificate);
                }
            }
            else
            {
                certificatesMenu.AddMenuItem("(None)").Enabled(false);
            }

            // Connections
            var connectionQuery = AzureService.ListAssets<ConnectionAsset>(automationAccount)
                .OrderBy(x => x.Name)
                .ToList();

            var connectionsMenu = addActivityMenu.AddMenuItem("Connection");
            if (connectionQuery.Any())
            {
                foreach (ConnectionAsset connection in connectionQuery)
                {
                    connectionsMenu.AddMenuItem(connection.Name)
                        .WithCommand(AddGetConnectionActivity)
                        .WithCommandParameter(connection);
                }
            }
            else
            {
                connectionsMenu.AddMenuItem("(None)").Enabled(false);
            }

            // Credentials
            var credentialQuery = AzureService.ListAssets<CredentialAsset>(automationAccount)
                .OrderBy(x => x.Name)
                .ToList();

            var credentialMenu = addActivityMenu.AddMenuItem("Credential");
            if (credentialQuery.Any())
            {
                foreach (CredentialAsset credential in credentialQuery)
                {
                    credentialMenu.AddMenuItem(credential.Name)
                        .WithCommand(AddGetCredentialActivity)
                        .WithCommandParameter(credential);
                }
            }
            else
            {
                credentialMenu.AddMenuItem("(None)").Enabled(false);
            }

            // Variables
            var variableQuery = AzureService.ListAssets<VariableAsset>(automationAccount)
                .OrderBy(x => x.Name)
                .ToList();

            var variableMenu = addActivityMenu.AddMenuItem("Variable");
            if (variableQuery.Any())
            {
                foreach (VariableAsset variable in variableQuery)
                {
                    variableMenu.AddMenuItem(variable.Name)
                        .WithCommand(AddGetVariableActivity)
                        .WithCommandParameter(variable);
                }
            }
            else
            {
                variableMenu.AddMenuItem("(None)").Enabled(false);
            }
        }

        /// <summary>
        /// Like UpdateActivityOutputDataSources, but for a renamed runbook parameter.
        /// </summary>
        public void UpdateRunbookParameterDataSources(string oldName, string newName)
        {
            foreach (var element in Elements.Items)
            {
                element.RunbookParameterNameChanged(oldName, newName);
            }
        }

        [NoChangeTracking]
        public override string DisplayName
        {
            get => _displayName;
            set => this.RaiseAndSetIfChanged(ref _displayName, value);
        }
        /// <summary>
        /// Makes the name unique and moves the activity off any occupied position before it is
        /// stored. A stroke colour already set is kept; only a null colour takes the user's
        /// default.
        /// </summary>
        public override void AddNewActivity(Activity activity)
        {
            Ensure.Any.IsNotNull(activity, "activity");

            activity.Name = SelectUniqueName(activity);
            activity.Position = FindBestPosition(activity.Position);
            activity.StrokeColor = activity.StrokeColor ?? _userOptions.ActivityStrokeColor;

            Runbook.AddOrUpdate(activity);
            _elements.AddOrUpdate(activity);
            // Selection is deferred until the view model exists, because the factory creates it
            // from the cache change.
            SelectWhenLoaded(activity);
            MarkChanged();
        }
        public override IRunbookStudioScreen CreateTaskScreen()
        {
            // The active element supplies its own task screen; with nothing active, or when it
            // returns null, a runbook-level task screen is created.
            return ActiveElement?.CreateTaskScreen() ?? ViewModelFactory.CreateTaskViewModel(this);
        }
        public IRunbookElementViewModel GetElement(string id)
        {
            EnsureArg.IsNotNullOrEmpty(id, nameof(id));
            // Lookup returns an optional value, so an unknown id gives null instead of throwing.
            return Elements.Lookup(id).ValueOrDefault();
        }
        public async Task OnDeleteSelected()
        {
            // Asks for confirmation first; answering No leaves everything in place.
            if (ShowYesOrNo("Are you sure you want to delete the selected elements?") == MessageBoxResult.No)
            {
                return;
            }

            // Copied to a list because removing elements changes SelectedElements while the loop
            // runs.
            var selectedElements = SelectedElements.OfType<IRunbookElementViewModel>().ToList();
            foreach (var element in selectedElements)
            {
                // The selection is cleared before the active element is removed, so the canvas
                // stops referring to it.
                if (ActiveElement == element)
                {
                    SelectedElements = Array.Empty<object>();
                }

                // Elements are removed one at a time, each awaiting its own Remove command, in
                // selection order.
                await element.Remove.Execute();
            }
        }
        /// <summary>
        /// Activities are placed first and links after them in the new selection.
        /// </summary>
        public void OnSelectAll()
        {
            var elements = new List<IRunbookElementViewModel>();
            elements.AddRange(Activities);
            elements.AddRange(Links);
            SelectedElements = elements.ToArray<object>();
        }
        protected override void Dispose(bool disposing)
        {
            // The caches and subscriptions are disposed before the base class cleans up.
            _cleanUp.Dispose();
            base.Dispose(disposing);
        }
        /// <summary>
        /// Upload checks use a validator that is given the Azure service, unlike the local
        /// validation in OnValidate.
        /// </summary>
        protected override ValidationResult GetUploadValidationResult()
        {
            return new UploadGraphicalRunbookValidator(AzureService).Validate(Runbook);
        }
        protected override async Task<RunbookAsset> InitializeRunbookAsset(RunbookAsset runbookAsset)
        {
            // The draft content is the serialized graphical runbook, stored in a fresh value
            // holder.
            var serializer = new RunbookSerializer(_discoveryService, FileService, _userOptions);
            var content = await serializer.SerializeAsync(Runbook, false);
            runbookAsset.Draft.Content = new ValueHolder<string>(content);

            // Output types and parameters are cleared before refilling, so the draft mirrors the
            // runbook and keeps no stale entries.
            runbookAsset.Draft.OutputTypes.Clear();
            runbookAsset.Draft.OutputTypes.AddRange(Runbook.OutputTypes.Select(x => x.TypeName));

            runbookAsset.Draft.Parameters.Clear();
            // Each parameter is created from its name and its upper-cased name; for example
            // "vmName" gives "VMNAME".
            runbookAsset.Draft.Parameters.AddRange(Runbook.Parameters.Select(x => new Parameter(x.Name, x.Name.ToUpperInvariant())
            {
                IsRequired = x.IsRequired,
                TypeName = x.TypeName,
                DefaultValue = x.DefaultValue
            }));

            return runbookAsset;
        }
        /// <summary>
        /// Stores the view's window rectangle, or an empty one when no view is attached, and sets
        /// the selection to null.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            WindowRect = View?.WindowRect ?? Rect.Empty;
            SelectedElements = null;
            base.OnDeactivate(close);
        }
        /// <summary>
        /// Clears the selection before rebuilding, because every element view model is recreated
        /// from the reloaded model.
        /// </summary>
        protected override void OnReload()
        {
            SelectedElements = Array.Empty<object>();

            // Edit batches the clear and the refill into one change set, so subscribers see a
            // single replacement instead of an empty cache followed by additions.
            _elements.Edit(updater =>
            {
                updater.Clear();
                updater.AddOrUpdate(Runbook.Activities);
                updater.AddOrUpdate(Runbook.Links);
            });
            _parameters.Edit(updater =>
            {
                updater.Clear();
                updater.AddOrUpdate(Runbook.Parameters);
            });
            _outputs.Edit(updater =>
            {
                updater.Clear();
                updater.AddOrUpdate(Runbook.OutputTypes);
            });
        }
        /// <summary>
        /// Runs the shared static validator over the whole runbook and publishes the result.
        /// </summary>
        protected override void OnValidate()
        {
            ValidationResult = Validator.Validate(Runbook);
        }

        /// <summary>
        /// Returns whether the runbook can be added as an activity to this runbook. If this is a workflow
        /// runbook, then only workflow runbooks can be added, and the same for PowerShell
        /// </summary>
        private bool CanAddRunbook(RunbookAsset asset)
        {
            // Graph runbooks are never offered as embedded runbooks.
            if (asset.RunbookType == RunbookType.Graph)
            {
                return false;
            }

            // Otherwise workflow support must match: a workflow runbook accepts only workflow
            // runbooks, and a non-workflow runbook accepts only non-workflow ones.
            return asset.RunbookType.SupportsWorkflow() == RunbookType.SupportsWorkflow();
        }

        /// <summary>
        /// Only disabled activities can be enabled; links and enabled activities return false.
        /// </summary>
        private bool CanEnableElement(IRunbookElementViewModel element)
        {
            if (element is not IActivityViewModel activity || activity.IsEnabled)
            {
                return false;
            }

            // An activity that is its own ancestor, because it sits on a loop, may always be
            // enabled.
            if (GetAncestors(activity).Contains(activity))
            {
                return true;
            }

            // An activity with parents may be enabled when at least one parent is enabled; one
            // with no parents is a root and is always allowed.
            var parentActivities = GetParents(activity).ToList();
            if (parentActivities.Any())
            {
                return parentActivities.Any(x => x.IsEnabled);
            }

            return true;
        }
        /// <summary>
        /// Paste is enabled by IsPasteAllowed, and any exception thrown while pasting is shown in
        /// an error dialog instead of reaching the caller.
        /// </summary>
        private ReactiveCommand<Unit, Unit> CreatePasteCommand()
        {
            var command = ReactiveCommand.Create(OnPaste, this.WhenAnyValue(x => x.IsPasteAllowed));
            command.ThrownExceptions.Subscribe(DialogService.ShowError);
            return command;
        }
        /// <summary>
        /// Disables the activity and all of its links, then walks its children breadth-first. A
        /// child stays enabled while any incoming link is still enabled. For example, disabling A
        /// in A→B, D→B leaves B enabled through D, while in A→B→C both B and C are disabled.
        /// </summary>
        private void DisableActivity(IActivityViewModel activity)
        {
            var modifiedActivities = new Queue<IActivityViewModel>();

            activity.IsEnabled = false;
            GetIncomingLinks(activity).ForEach(link =>
            {
                link.IsEnabled = false;
            });
            foreach (var outgoingLink in GetOutgoingLinks(activity))
            {
                outgoingLink.IsEnabled = false;
                var child = GetActivity(outgoingLink.ChildActivityId);
                modifiedActivities.Enqueue(child);
            }

            while (modifiedActivities.Any())
            {
                var modifiedChildActivity = modifiedActivities.Dequeue();
                // Children that are already disabled are skipped, which also stops the walk from
                // going round a loop again.
                if (!modifiedChildActivity.IsEnabled)
                {
                    continue;
                }
                if (!GetIncomingLinks(modifiedChildActivity)
                    .Any(x => x.IsEnabled))
                {
                    // No longer reachable, so disable it and continue

                    modifiedChildActivity.IsEnabled = false;
                    foreach (var childActivityLink in GetOutgoingLinks(modifiedChildActivity))
                    {
                        childActivityLink.IsEnabled = false;
                        var child = GetActivity(childActivityLink.ChildActivityId);
                        modifiedActivities.Enqueue(child);
                    }
                }
            }
        }
        /// <summary>
        /// A null position starts at (100, 100). Each occupied spot moves the point by 50 on both
        /// axes: if (100, 100) is taken, the result is (150, 150).
        /// </summary>
        private Point FindBestPosition(Point? point)
        {
            var result = point ?? new Point(100, 100);
            if (Runbook.Activities == null)
            {
                return result;
            }

            while (Activities.Any(x => x.Position == result))
            {
                result.X += 50;
                result.Y += 50;
            }

            return result;
        }
        /// <summary>
        /// Matches both the connection type name and the connection name, with case-sensitive
        /// comparisons.
        /// </summary>
        private IEnumerable<ISmartActivityViewModel> GetAllActivitiesUsingConnection(string connectionTypeName, string connectionName)
        {
            return Activities.OfType<ISmartActivityViewModel>()
                .Where(x => x.ConnectionTypeName.Equals(connectionTypeName, StringComparison.Ordinal) && x.ConnectionName.Equals(connectionName, StringComparison.Ordinal));
        }
        /// <summary>
        /// Refreshes the task pane for the new active element and records an activity in the
        /// recently-used list that UpdateContextMenu shows.
        /// </summary>
        private void OnActiveElementChanged()
        {
            // Force refreshes the task pane
            ShowTaskScreen();

            if (ActiveElement is IActivityViewModel activity)
            {
                _discoveryService.UpdateRecentlyUsed(activity.Model);
            }
        }
        /// <summary>
        /// New code activities are placed at the view's current drop position.
        /// </summary>
        private void OnAddCodeActivity()
        {
            var activity = new WorkflowScriptActivity
            {
                Position = View.GetDropPosition()
            };

            AddNewActivity(activity);
        }
        /// <summary>
        /// Builds the activity lazily so that a missing module raises a RunbookStudioException
        /// inside the try block below.
        /// </summary>
        private void OnAddFavoriteActivity(FavoriteActivity favorite)
        {
            Ensure.Any.IsNotNull(favorite, nameof(favorite));

            Activity CreateActivity()
            {
                var moduleName = favorite.ModuleName;
                var moduleQuery = _discoveryService.Modules.LookupModule(moduleName);

                var module = moduleQuery.ValueOrThrow(() => ExceptionFactory.PowerShellModuleNotFoundException(moduleName));
                var commandName = favorite.CommandName;

                var discoveryType = module.DiscoveryType;
                // A module whose discovery type does not list the command as a command activity
                // produces a smart activity. When there is no discovery type, or the command is
                // listed, a plain command activity is created.
                if (discoveryType != null && !discoveryType.CommandActivities.Contains(commandName, StringComparer.OrdinalIgnoreCase))
                {
                    return new SmartActivity(new SmartActivityType(moduleName, commandName)) { Position = View.GetDropPosition() };
                }

                return new CommandActivity(new CommandActivityType(moduleName, commandName)) { Position = View.GetDropPosition() };
            }

            try
            {
                var activity = CreateActivity();
                AddNewActivity(activity);
            }
            catch (RunbookStudioException ex)
            {
                // Only RunbookStudioException is caught and shown; other exceptions propagate.
                ShowError(ex);
            }
        }
        /// <summary>
        /// Inserts a Get-AutomationCertificate command from the asset management module, with its
        /// Name parameter fixed to the chosen asset. The connection, credential and variable
        /// handlers below follow the same pattern with their own commands.
        /// </summary>
        private void OnAddGetCertificateActivity(CertificateAsset asset)
        {
            try
            {
                Ensure.Any.IsNotNull(asset, nameof(asset));

                var activity = new CommandActivity(new CommandActivityType(_discoveryService.GetCommand("Orchestrator.AssetManagement.Cmdlets", "Get-AutomationCertificate")))
                {
                    Position = View.GetDropPosition()
                };
                activity.Parameters["Name"] = new ConstantValueDataSource(asset.Name);

                AddNewActivity(activity);
            }
            catch (RunbookStudioException ex)
            {
                ShowError(ex);
            }
        }
        private void OnAddGetConnectionActivity(ConnectionAsset asset)
        {
            try
            {
                Ensure.Any.IsNotNull(asset, nameof(asset));

                var activity = new CommandActivity(new CommandActivityType(_discoveryService.GetCommand("Orchestrator.AssetManagement.Cmdlets", "Get-AutomationConnection")))
                {
                    Position = View.GetDropPosition()
                };

                activity.Parameters["Name"] = new ConstantValueDataSource(asset.Name);

                AddNewActivity(activity);
            }
            catch (RunbookStudioException ex)
            {
                ShowError(ex);
            }
        }
        private void OnAddGetCredentialActivity(CredentialAsset asset)
        {
            try
            {
                Ensure.Any.IsNotNull(asset, nameof(asset));

                var activity = new CommandActivity(new CommandActivityType(_discoveryService.GetCommand("Orchestrator.AssetManagement.Cmdlets", "Get-AutomationPSCredential")))
                {
                    Position = View.GetDropPosition()
                };
                activity.Parameters["Name"] = new ConstantValueDataSource(asset.Name);

                AddNewActivity(activity);
            }
            catch (RunbookStudioException ex)
            {
                ShowError(ex);
            }
        }
        private void OnAddGetVariableActivity(VariableAsset asset)
        {
            try
            {
                Ensure.Any.IsNotNull(asset, nameof(asset));

                var activity = new CommandActivity(new CommandActivityType(_discoveryService.GetCommand("Orchestrator.AssetManagement.Cmdlets", "Get-AutomationVariable")))
                {
                    Position = View.GetDropPosition()
                };
                activity.Parameters["Name"] = new ConstantValueDataSource(asset.Name);

                AddNewActivity(activity);
            }
            catch (RunbookStudioException ex)
            {
                ShowError(ex);
            }
        }
        private void OnAddInputParameter()
        {
            // Opens the parameter dialog with null, so it adds a new parameter instead of editing
            // one.
            DialogService.ShowAddOrUpdateRunbookParameterDialog(this, null);
        }
        private void OnAddJunctionActivity()
        {
            var activity = new JunctionActivity
            {
                Position = View.GetDropPosition()
            };

            AddNewActivity(activity);
        }
        /// <summary>
        /// The invoke-runbook activity type takes the asset's parameters and output types, so the
        /// embedded runbook's inputs and outputs are available on the canvas.
        /// </summary>
        private void OnAddRunbookActivity(RunbookAsset asset)
        {
            var activityType = new InvokeRunbookActivityType(asset.Name)
            {
                Parameters = asset.Parameters,
                OutputTypes = asset.OutputTypes
            };
            var activity = new InvokeRunbookActivity(activityType)
            {
                Position = View.GetDropPosition()
            };

            AddNewActivity(activity);
        }
        /// <summary>
        /// Applies only when the active element is an activity; links and empty selections do
        /// nothing.
        /// </summary>
        private void OnAddToFavorites()
        {
            if (ActiveElement is IActivityViewModel activity)
            {
                activity.AddToFavorites();
            }
        }

        /// <summary>
        /// Links in the selection are ignored: only activities are passed on to be aligned. The
        /// other align and distribute handlers do the same.
        /// </summary>
        private void OnAlignBottom()
        {
            var activities = SelectedElements.OfType<IActivityViewModel>().ToList();
            ArrangementHelper.AlignBottom(activities);
        }
        private void OnAlignCenter()
        {
            var activities = SelectedElements.OfType<IActivityViewModel>().ToList();
            ArrangementHelper.AlignCenter(activities);
        }
        private void OnAlignLeft()
        {
            var activities = SelectedElements.OfType<IActivityViewModel>().ToList();
            ArrangementHelper.AlignLeft(activities);
        }
        private void OnAlignMiddle()
        {
            var activities = SelectedElements.OfType<IActivityViewModel>().ToList();
            ArrangementHelper.AlignMiddle(activities);
        }
        private void OnAlignRight()
        {
            var activities = SelectedElements.OfType<IActivityViewModel>().ToList();
            ArrangementHelper.AlignRight(activities);
        }
        private void OnAlignTop()
        {
            var activities = SelectedElements.OfType<IActivityViewModel>().ToList();
            ArrangementHelper.AlignTop(activities);
        }
        /// <summary>
        /// Arranges the whole runbook, whatever is selected.
        /// </summary>
        private void OnAutoAlign()
        {
            ArrangementHelper.AutoAlign(this);
        }
        /// <summary>
        /// Cast requires every selected object to be a runbook element view model; only the models
        /// are placed on the shared clipboard.
        /// </summary>
        private void OnCopySelected()
        {
            var models = SelectedElements.Cast<IRunbookElementViewModel>().Select(x => x.Model);
            CopyPasteHelper.Copy(models);
        }
        /// <summary>
        /// The elements are copied to the clipboard first, then removed through Remove(elements),
        /// so links attached to a cut activity are removed too.
        /// </summary>
        private void OnCut()
        {
            var elements = SelectedElements.Cast<IRunbookElementViewModel>().ToList();
            CopyPasteHelper.Copy(elements.Select(x => x.Model));
            Remove(elements);
        }
        /// <summary>
        /// Each selected activity is disabled in turn, and the selection is then cleared.
        /// </summary>
        private void OnDisableActivities()
        {
            var activities = SelectedElements.OfType<IActivityViewModel>();
            foreach (var activity in activities)
            {
                DisableActivity(activity);
            }

            SelectedElements = Array.Empty<object>();
        }
        private void OnDistributeHorizontally()
        {
            var activities = SelectedElements.OfType<IActivityViewModel>().ToList();
            ArrangementHelper.DistributeHorizontally(activities);
        }
        private void OnDistributeVertically()
        {
            var activities = SelectedElements.OfType<IActivityViewModel>().ToList();
            ArrangementHelper.DistributeVertically(activities);
        }
        /// <summary>
        /// Enables the active activity and every descendant, each counted once by Id, and then
        /// syncs incoming links. Every link takes its parent's enabled state.
        /// </summary>
        private void OnEnableActiveElement()
        {
            // A link into an activity is enabled only when its parent activity is enabled.
            void EnableIncomingLinks(IActivityViewModel childActivity)
            {
                foreach (var incomingLink in GetIncomingLinks(childActivity))
                {
                    var parentActivity = GetActivity(incomingLink.ParentActivityId);
                    incomingLink.IsEnabled = parentActivity.IsEnabled;
                }
            }

            if (ActiveElement is not IActivityViewModel activity)
            {
                return;
            }

            activity.IsEnabled = true;
            EnableIncomingLinks(activity);

            var children = GetDescendants(activity).DistinctBy(x => x.Id).ToList();
            foreach (var child in children)
            {
                child.IsEnabled = true;
            }

            // Links are synced in a second pass, after all descendants are enabled, so a link
            // between two descendants sees its parent already enabled.
            foreach (var child in children)
            {
                EnableIncomingLinks(child);
            }
        }
        /// <summary>
        /// Clears the selection, lets the helper add the copied models to the runbook relative to
        /// the view, and then adds them to the cache.
        /// </summary>
        private void OnPaste()
        {
            SelectElements(System.Array.Empty<IRunbookElementViewModel>());

            var models = CopyPasteHelper.Paste(Runbook, View).ToList();
            _elements.AddOrUpdate(models);

            // Selects the first pasted element. When nothing was pasted this is null, which
            // ActiveElement treats like an empty selection.
            var selected = models.Select(x => GetElement(x.Id)).FirstOrDefault();
            SelectedElements = new object[] { selected };
            MarkChanged();
        }
        private void OnScaleToFit()
        {
            View?.ScaleToFit();
        }
        /// <summary>
        /// Renders the element to a bitmap under a busy cursor and places it on the clipboard.
        /// </summary>
        private void OnScreenShotToClipboard(FrameworkElement frameworkElement)
        {
            using (ShowBusyCursor())
            {
                var bitmap = frameworkElement.ConvertToBitmap();
                FileService.CopyImageToClipboard(bitmap);
            }
        }
        /// <summary>
        /// Suggests "&lt;runbook name&gt;.png"; a cancelled dialog returns an empty name and
        /// nothing is written.
        /// </summary>
        private void OnScreenShotToFile(FrameworkElement frameworkElement)
        {
            var defaultFileName = RunbookName + ".png";
            var fileName = DialogService.ShowSaveFileDialog(defaultFileName, "Image File|*.png", ".png");
            if (fileName.IsNullOrEmpty())
            {
                return;
            }

            using (ShowBusyCursor())
            {
                var bitmap = frameworkElement.ConvertToBitmap();
                try
                {
                    // The file is created or overwritten and filled with a single-frame PNG; file
                    // service errors are shown instead of thrown.
                    using (var stream = FileService.CreateFileStream(fileName, FileMode.Create, FileAccess.Write))
                    {
                        var encoder = new PngBitmapEncoder
                        {
                            Frames =
                            {
                                BitmapFrame.Create(bitmap)
                            }
                        };

                        encoder.Save(stream);
                    }
                }
                catch (FileServiceException ex)
                {
                    ShowError(ex);
                }
            }
        }
        /// <summary>
        /// Only an activity as the first selected element opens the code dialog; anything else does
        /// nothing.
        /// </summary>
        private void OnViewCode()
        {
            try
            {
                if (SelectedElements?.FirstOrDefault() is not IActivityViewModel activity)
                {
                    return;
                }

                var codeGenerator = new PowerShellActivityCodeGenerator(_discoveryService, activity.Model);
                DialogService.ShowPowerShellCodeDialog(codeGenerator);
            }
            catch (RunbookStudioException ex)
            {
                ShowError(ex);
            }
        }
        /// <summary>
        /// Returns the active tenant's connection only when its type matches the activity's
        /// connection type exactly. It returns null both when the types differ and when no
        /// connection is found, because the comparison then evaluates to null, not true.
        /// </summary>
        private SmartConnection GetConnection(ISmartActivityViewModel activity)
        {
            var connection = _discoveryService.Connections.GetActiveTenantSmartConnection(activity.ConnectionName);
            if (!(connection?.ConnectionType.Equals(activity.ConnectionTypeName, StringComparison.Ordinal) == true))
            {
                return null;
            }

            return connection;
        }
        /// <summary>
        /// Waits for the first change reported for this id on the main thread and selects the
        /// matching activity view model, with a single subscription at a time through
        /// _autoSelector.
        /// </summary>
        private void SelectWhenLoaded(Activity activity)
        {
            _autoSelector.Disposable = Elements
           .Watch(activity.Id)
           .ObserveOnMainThread()
           .Take(1)
           .Subscribe(change =>
           {
               if (change.Current is IActivityViewModel activityVm)
               {
                   SelectedElements = new object[] { activityVm };
               }
           });
        }
        /// <summary>
        /// Unlike the activity overload, this sets ActiveElement directly and leaves
        /// SelectedElements alone, then aligns the new link.
        /// </summary>
        private void SelectWhenLoaded(ActivityLink link)
        {
            _autoSelector.Disposable = Elements
                .Watch(link.Id)
                .ObserveOnMainThread()
                .Take(1)
                .Subscribe(change =>
                {
                    var linkVm = change.Current as IActivityLinkViewModel;
                    ActiveElement = linkVm;
                    ArrangementHelper.AutoAlign(linkVm);
                });
        }
        /// <summary>
        /// Returns the name unchanged when no other activity's label matches it, ignoring case.
        /// Otherwise it appends " (n)", counting up from 1: with "Get-Item" and "Get-Item (1)" both
        /// taken, it returns "Get-Item (2)".
        /// </summary>
        private string SelectUniqueName(Activity activity)
        {
            Ensure.Any.IsNotNull(activity);

            // Simplest case is no conflict
            if (!HasConflict(activity.Name))
            {
                return activity.Name;
            }

            // There is a conflict, so find the next unique name
            var i = 1;
            var name = string.Format("{0} ({1})", activity.Name, i);
            while (HasConflict(name))
            {
                ++i;
                name = string.Format("{0} ({1})", activity.Name, i);
            }
            return name;

            // The activity itself is excluded, so re-adding or renaming an activity does not clash
            // with its own label.
            bool HasConflict(string name) => Activities.Where(x => x.Model != activity)
                    .Any(x => name.Equals(x.Label, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Merges the Refresh streams of the activities present at call time, each tagged with its
        /// activity; the Switch in the constructor replaces this stream when the set changes.
        /// </summary>
        private IObservable<IActivityViewModel> WhenAnyActivityRefreshed()
        {
            return Observable.Merge(Activities.Select(x => x.Refresh.Select(_ => x)));
        }

        #region Selection Changed
        [NoChangeTracking]
        public object[] SelectedElements
        {
            get => _selectedElements;
            // Raises PropertyChanged on every assignment, without the equality check the other
            // properties use.
            set
            {
                _selectedElements = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Uses an empty array rather than null, so handlers that call OfType or Cast on the
        /// selection keep working.
        /// </summary>
        public void ClearSelection()
        {
            SelectedElements = Array.Empty<object>();
        }
        #endregion
    }
}
