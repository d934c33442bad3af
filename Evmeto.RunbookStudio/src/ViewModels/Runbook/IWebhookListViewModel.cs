/*
 * A webhook list that exposes its tiles as a read-only observable collection, a command to create
 * a webhook and the selected tile.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using ReactiveUI;
using Evmeto.RunbookStudio.ViewModels.SharedResources;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public interface IWebhookListViewModel
    {
        ReadOnlyObservableCollection<WebhookTileViewModel> Webhooks { get; }

        ReactiveCommand<Unit, Unit> CreateWebhook { get; }
        WebhookTileViewModel SelectedItem { get; set; }
    }
}
