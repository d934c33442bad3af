/*
 * Wraps a command activity for the runbook designer. The constructor sets the icon and tooltip,
 * exposes a read-only observable view of a parameter cache, and wires later changes of the
 * selected parameter set so they are written to the model and then trigger the Refresh command.
 * DoRefresh asks the discovery service for the command's current parameter sets and output types,
 * resolves the selected set (falling back to the default set), reloads the cache with that set's
 * non-common parameters, and prunes stored parameter values that no longer match. Disposing
 * releases the cache and its observable view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public sealed class CommandActivityViewModel : ParameterizedActivityViewModelBase, ICommandActivityViewModel
    {
        private readonly IDisposable _cleanUp;
        private readonly IDiscoveryService _discoveryService;
        private readonly IViewModelFactory _viewModelFactory;
        /// <summary>
        /// Keyed by Parameter.Id, so DoRefresh can look up stored parameter values by the same key.
        /// </summary>
        private readonly SourceCache<Parameter, string> _parameters;
        private string _parameterSet;

        public CommandActivityViewModel(IGraphicalRunbookViewModel runbook, 
            CommandActivity activity, 
            IDiscoveryService discoveryService,
            IMessageService messageService,
            IViewModelFactory viewModelFactory) : base(runbook, activity, messageService)
        {
            Ensure.Any.IsNotNull(runbook, nameof(runbook));
            Ensure.Any.IsNotNull(activity, nameof(activity));
            _discoveryService = Ensure.Any.IsNotNull(discoveryService, nameof(discoveryService));
            _viewModelFactory = Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

            Icon = runbook.GetIconUrl(this);
            IconToolTip = activity.ActivityType.ModuleName;

            _parameters = new SourceCache<Parameter, string>(x => x.Id);
            Parameters = _parameters.AsObservableCache();

            // Skip(1) drops the value WhenAnyValue emits on subscription, so construction neither
            // writes to the model nor triggers Refresh; only later selections do.
            this.WhenAnyValue(x => x.ParameterSet)
                .Skip(1)
                .Do(x => Model.ParameterSet = x)
                .Select(_ => Unit.Default)
                .InvokeCommand(this, x => x.Refresh);

            _cleanUp = new CompositeDisposable(_parameters, Parameters);
        }

        /// <summary>
        /// The constructor passes its CommandActivity to base, so this typed view is backed by the
        /// same object.
        /// </summary>
        public new CommandActivity Model => base.Model as CommandActivity;

        public string ModuleName => Model.ActivityType.ModuleName;

        public override string Name => Model.ActivityType.CommandName;

        public IEnumerable<ParameterSet> ParameterSets => Model.ActivityType.ParameterSets;

        public string ParameterSet
        {
            get => _parameterSet;
            set => this.RaiseAndSetIfChanged(ref _parameterSet, value);
        }

        public override void AddToFavorites()
        {
            _discoveryService.Favorites.Add(Model.ActivityType.ModuleName, Model.ActivityType.CommandName);
        }

        public override IRunbookStudioScreen CreateTaskScreen()
        {
            return _viewModelFactory.CreateTaskViewModel(this);
        }

        /// <summary>
        /// A command that declares at least one output type links by pipeline by default; one with
        /// none links by sequence.
        /// </summary>
        public override LinkType GetDefaultLinkType()
        {
            if (Model.ActivityType.OutputTypes.Any())
            {
                return LinkType.Pipeline;
            }

            return LinkType.Sequence;
        }

        public override async Task<Unit> DoRefresh()
        {
            // The busy overlay stays up until the using block ends, covering both the discovery
            // call and the cache rebuild.
            using (ActivateBusyOverlay($"Discovering {Name}"))
            {
                var command = await _discoveryService.GetCommandAsync(ModuleName, Name);
                Model.ActivityType.ParameterSets = command.ParameterSets;
                Model.ActivityType.OutputTypes = command.OutputTypes;

                // While notifications are suppressed, the ParameterSet assignments below do not
                // reach the WhenAnyValue pipeline, so they neither write back to the model nor
                // start another Refresh.
                using (SuppressChangeNotifications())
                {
                    ParameterSet = Model.ParameterSet;

                    ParameterSet parameterSet = null;
                    // The name match ignores case, so a stored "bycomputername" matches a set
                    // named "ByComputerName".
                    if (ParameterSet.IsNotNullOrEmpty())
                    {
                        parameterSet = Model.ActivityType.ParameterSets.FirstOrDefault(x => x.Name.Equals(ParameterSet, StringComparison.OrdinalIgnoreCase));
                    }

                    // When no name is stored or none matches, the default set is used and its name
                    // is saved to the model.
                    if (parameterSet == null)
                    {
                        parameterSet = Model.ActivityType.GetDefaultParameterSet();
                        ParameterSet = parameterSet.Name;
                        Model.ParameterSet = ParameterSet;
                    }

                    var parameters = parameterSet.Parameters
                        .Where(x => !x.IsCommonParameter())
                        .ToList();

                    // Edit applies the clear and the re-add as one batch, so subscribers to
                    // Parameters see a single change set.
                    _parameters.Edit(cache =>
                    {
                        cache.Clear();
                        cache.AddOrUpdate(parameters);
                
                        // Model values whose key is not a parameter id in the rebuilt cache are
                        // removed. For example, after switching sets, a value for a parameter that
                        // exists only in the old set is dropped and the activity is marked
                        // changed.
                        if (Model.Parameters.RemoveAll(value => !cache.Lookup(value.Key).HasValue) > 0)
                        {
                            MarkChanged(true);
                        }
                    });
                }
            }

            return Unit.Default;
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                _cleanUp.Dispose();
            }
            base.Dispose(isDisposing);
        }
    }
}
