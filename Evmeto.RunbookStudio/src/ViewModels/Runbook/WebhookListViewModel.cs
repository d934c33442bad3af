/*
 * Shows the webhooks of one runbook as a sorted, live list of tiles under a parent automation
 * account. The parent supplies the connection state, the webhook change stream and the create
 * action. This view model projects them into IsConnected, Webhooks, Count and a DisplayName that
 * carries the count. Creating a webhook is allowed only while connected and when the runbook has a
 * published version. The subscriptions gathered in _cleanUp end when the view model is disposed.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.ViewModels.Automation;
using Evmeto.RunbookStudio.ViewModels.SharedResources;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public class WebhookListViewModel : GroupViewModel, IWebhookListViewModel
    {
        private readonly ReadOnlyObservableCollection<WebhookTileViewModel> _webhooks;
        private readonly ObservableAsPropertyHelper<bool> _isConnected;
        private readonly ObservableAsPropertyHelper<int> _count;
        private readonly IAutomationAccountViewModel _parent;
        private readonly IDisposable _cleanUp;
        private WebhookTileViewModel _selectedItem;

        public WebhookListViewModel(IAutomationAccountViewModel parent, RunbookAsset runbook, IMessageService messageService) : base(messageService, "Webhooks")
        {
            _parent = EnsureArg.IsNotNull(parent, nameof(parent));
            Runbook = EnsureArg.IsNotNull(runbook, nameof(runbook));

            Icon = Glyphs.WebhookLarge;

            _isConnected = _parent.WhenAnyValue(x => x.IsConnected)
                .ToProperty(this, x => x.IsConnected, initialValue: false);

            // The published check is taken once here, so a later change in the runbook's state
            // does not enable or disable CreateWebhook.
            var isPublished = Observable.Return(runbook.RunbookState.IsPublishedVersionAvailable());

            // CreateWebhook can run only when both inputs are true; losing the connection disables
            // it again.
            var canCreateWebhook = this.WhenAnyValue(x => x.IsConnected)
                .CombineLatest(isPublished, (x, y) => x && y);

            CreateWebhook = ReactiveCommand.CreateFromTask(() => _parent.AddWebhookAsync(Runbook), canCreateWebhook, RxApp.MainThreadScheduler);

            // Each webhook from the parent becomes a tile, ordered by Name, and changes are
            // applied to Webhooks on the main thread; 25 is passed as the binding's reset
            // threshold.
            var webhooksSubscription = parent.ConnectWebhooks(runbook)
                .Transform(x => new WebhookTileViewModel(_parent, Runbook, x, messageService))
                .Sort(SortExpressionComparer<WebhookTileViewModel>.Ascending(x => x.Name))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _webhooks, 25)
                .Subscribe();

            // Count uses its own subscription to the same stream, so it updates independently of
            // the tile binding.
            _count = parent.ConnectWebhooks(runbook)
                .ForAggregation()
                .Count()
                .ToProperty(this, x => x.Count, false, RxApp.MainThreadScheduler);

            // A count of 3 gives the title "Webhooks (3)".
            this.WhenAnyValue(x => x.Count)
                .Select(count => $"Webhooks ({count})")
                .BindTo(this, x => x.DisplayName);

            _cleanUp = new CompositeDisposable(CreateWebhook, webhooksSubscription, _isConnected, _count);
        }

        public bool IsConnected => _isConnected.Value;
        public RunbookAsset Runbook { get; }
        public ReactiveCommand<Unit, Unit> CreateWebhook { get; }

        public ReadOnlyObservableCollection<WebhookTileViewModel> Webhooks => _webhooks;

        public WebhookTileViewModel SelectedItem
        {
            get => _selectedItem;
            set => this.RaiseAndSetIfChanged(ref _selectedItem, value);
        }

        public int Count => _count.Value;

        protected override void Dispose(bool disposing)
        {
            // Ends the tile binding, the command and both property helpers before the base group
            // cleanup runs.
            _cleanUp?.Dispose();
            base.Dispose(disposing);
        }
    }
}
