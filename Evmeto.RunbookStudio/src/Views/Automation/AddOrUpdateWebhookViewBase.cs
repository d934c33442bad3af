namespace Evmeto.RunbookStudio.Views.Automation
{
    using Evmeto.RunbookStudio.ViewModels.Automation;
    using ReactiveUI;

    /// <summary>
    /// Abstract base class for AddOrUpdateWebhookView, used to provide the XAML view with a type
    /// </summary>
    public abstract class AddOrUpdateWebhookViewBase : ReactiveWindow<AddOrUpdateWebhookViewModel>
    {
    }
}
