/*
 * Exposes job stream records as a filtered, sorted collection of item view models and keeps four
 * per-type counts. One published subscription to the cache, batched into one-second windows so
 * bursts of changes arrive together, feeds both the list and the counts. It is connected only
 * after every consumer has subscribed. Changing any of the four Show flags rebuilds the list
 * filter. All subscriptions are released together through one composite disposable.
 */
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using Evmeto.RunbookStudio.Common.Extensions;

using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    /// <summary>
    /// Runbook Studio view model for job streams
    /// </summary>
    public sealed class RunbookJobStreamsViewModel : ReactiveObject, IRunbookJobStreamsViewModel
    {
        /// <summary>
        /// Collects every constructor subscription, including the connection of the shared feed, so
        /// Dispose tears them all down at once.
        /// </summary>
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();

        private readonly ReadOnlyObservableCollection<IJobStreamViewModel> _jobstreams;
        private readonly ObservableAsPropertyHelper<int> _errorCount;
        private readonly ObservableAsPropertyHelper<int> _outputCount;
        private readonly ObservableAsPropertyHelper<int> _verboseCount;
        private readonly ObservableAsPropertyHelper<int> _warningCount;

        /// <summary>
        /// Every stream type is shown until the view turns a flag off.
        /// </summary>
        private bool _showErrorStreams = true;
        private bool _showOutputStreams = true;
        private bool _showVerboseStreams = true;
        private bool _showWarningStreams = true;

        public RunbookJobStreamsViewModel(IObservableCache<RunbookJobStream, string> jobStreams, IViewModelFactory viewModelFactory)
        {
            EnsureThat.Ensure.Any.IsNotNull(jobStreams, nameof(jobStreams));

            // Share this subscription, as it's used by multiple collections and aggregates
            IConnectableObservable<IChangeSet<RunbookJobStream, string>> sharedStreamObservable = jobStreams.Connect()
                                                                                                            .Batch(TimeSpan.FromSeconds(1))
                                                                                                            .Publish();

            // WhenAnyValue emits a new predicate when subscribed and again whenever any flag
            // changes, and the list filter then re-evaluates every item against it; e.g. setting
            // ShowVerboseStreams to false removes verbose items from JobStreams while VerboseCount
            // stays the same.
            var filter = this.WhenAnyValue(x => x.ShowOutputStreams,
                                           x => x.ShowVerboseStreams,
                                           x => x.ShowWarningStreams,
                                           x => x.ShowErrorStreams,
                                           (showOutputs, showVerbose, showWarnings, showErrors) => CreateFilterPredicate(showOutputs, showVerbose, showWarnings, showErrors));

            // Each stream that passes the filter is turned into an item view model by the factory,
            // ordered by its creation time, and bound on the main thread into the read-only
            // collection.
            sharedStreamObservable.Filter(filter)
                                  .Transform(viewModelFactory.CreateRunbookJobStreamViewModel)
                                  .Sort(SortExpressionComparer<IJobStreamViewModel>.Ascending(x => x.CreationTime))
                                  .ObserveOnMainThread()
                                  .Bind(out _jobstreams)
                                  .Subscribe()
                                  .DisposeWith(_cleanUp);

            // The counts filter the shared feed by type alone and ignore the Show flags; with no
            // debug count, debug streams appear only in the list.
            sharedStreamObservable.Filter(x => x.StreamType == JobStreamType.Error)
                                  .ForAggregation()
                                  .Count()
                                  .ToProperty(this, x => x.ErrorCount, out _errorCount)
                                  .DisposeWith(_cleanUp);

            // Output count, kept the same way as the error count above.
            sharedStreamObservable.Filter(x => x.StreamType == JobStreamType.Output)
                                  .ForAggregation()
                                  .Count()
                                  .ToProperty(this, x => x.OutputCount, out _outputCount)
                                  .DisposeWith(_cleanUp);

            sharedStreamObservable.Filter(x => x.StreamType == JobStreamType.Verbose)
                                  .ForAggregation()
                                  .Count()
                                  .ToProperty(this, x => x.VerboseCount, out _verboseCount)
                                  .DisposeWith(_cleanUp);

            // This is the last consumer; the Connect below starts the shared feed, and a consumer
            // subscribing after it would miss the changes already published.
            sharedStreamObservable.Filter(x => x.StreamType == JobStreamType.Warning)
                                  .ForAggregation()
                                  .Count()
                                  .ToProperty(this, x => x.WarningCount, out _warningCount)
                                  .DisposeWith(_cleanUp);

            // Connect the shared subscription
            sharedStreamObservable.Connect()
                                  .DisposeWith(_cleanUp);
        }

        /// <summary>
        /// Reads the latest count the helper has pushed from the aggregation above.
        /// </summary>
        public int ErrorCount => _errorCount.Value;

        public ReadOnlyObservableCollection<IJobStreamViewModel> JobStreams => _jobstreams;

        public int OutputCount => _outputCount.Value;

        public bool ShowErrorStreams { get => _showErrorStreams; set => this.RaiseAndSetIfChanged(ref _showErrorStreams, value); }

        public bool ShowOutputStreams { get => _showOutputStreams; set => this.RaiseAndSetIfChanged(ref _showOutputStreams, value); }

        public bool ShowVerboseStreams { get => _showVerboseStreams; set => this.RaiseAndSetIfChanged(ref _showVerboseStreams, value); }

        public bool ShowWarningStreams { get => _showWarningStreams; set => this.RaiseAndSetIfChanged(ref _showWarningStreams, value); }

        public int VerboseCount => _verboseCount.Value;

        public int WarningCount => _warningCount.Value;

        /// <summary>
        /// Disposing stops the shared feed and all derived subscriptions together.
        /// </summary>
        public void Dispose()
        {
            _cleanUp?.Dispose();
        }

        /// <summary>
        /// The predicate holds the flag values as they were when it was built; a stream type
        /// outside the switch, such as Debug, always passes and cannot be hidden.
        /// </summary>
        private static Func<RunbookJobStream, bool> CreateFilterPredicate(bool showOutputs, bool showVerbose, bool showWarnings, bool showErrors)
        {
            return (jobStream) =>
            {
                switch (jobStream.StreamType)
                {
                    case JobStreamType.Output:
                        return showOutputs;

                    case JobStreamType.Warning:
                        return showWarnings;

                    case JobStreamType.Error:
                        return showErrors;

                    case JobStreamType.Verbose:
                        return showVerbose;
                }

                return true;
            };
        }
    }
}
