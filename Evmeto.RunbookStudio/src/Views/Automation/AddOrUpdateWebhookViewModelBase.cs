namespace Evmeto.RunbookStudio.Views.Automation
{
    using Evmeto.RunbookStudio.ViewModels.Automation;
    using ReactiveUI;

    /// <summary>
    /// Abstract base class for AddOrUpdateWebhookViewModels, used to provide the XAML view with a type
    /// </summary>
    public abstract class AddOrUpdateWebhookViewModelBase : ReactiveWindow<AddOrUpdateWebhookViewModel>
    {
    }
}
