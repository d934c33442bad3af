/*
 * Connects the webhook add/edit dialog to its view model through ReactiveUI bindings that are
 * created when the view activates and disposed when it deactivates. The IsNewWebhook flag sets the
 * title, locks the name and expiration fields when an existing webhook is edited, and shows the
 * URL group only for a new webhook. Validation results are attached to three input fields by key
 * name. The view's DialogResult is bound both ways, so a value the view model sets reaches the
 * view.
 */
using System;
using System.Reactive;
using System.Windows;
using ReactiveUI;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.Automation;

namespace Evmeto.RunbookStudio.Views.Automation
{
    /// <summary>Manage webhooks</summary>
    public partial class AddOrUpdateWebhookView : AddOrUpdateWebhookViewBase
    {
        /// <summary>Add or edit a webhook</summary>
        public AddOrUpdateWebhookView()
        {
            InitializeComponent();

            // Each binding is handed to d so that it is disposed on deactivation and does not pile
            // up duplicate subscriptions if the view activates again.
            this.WhenActivated(d =>
            {
                // Mirroring ViewModel into DataContext lets plain XAML bindings inside the view
                // resolve against the same view model instance.
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                d(this.OneWayBind(ViewModel, vm => vm.IsNewWebhook, v => v.Title, x => x ? "New Webhook" : "Edit Webhook"));
                // The converter negates the flag, so true (new) leaves the name editable and false
                // (existing) makes it read-only.
                d(this.OneWayBind(ViewModel, vm => vm.IsNewWebhook, v => v.NameField.IsReadOnly, x => !x));
                d(this.OneWayBind(ViewModel, vm => vm.IsNewWebhook, v => v.ExpirationField.IsReadOnly, x => !x));
                d(this.OneWayBind(ViewModel, vm => vm.Hosts, v => v.RunOnField.ItemsSource));

                d(this.OneWayBind(ViewModel, vm => vm.Parameters, v => v.Parameters.ItemsSource));
                d(this.BindValidation(ViewModel, v => v.NameField, "WebhookName"));
                d(this.BindValidation(ViewModel, v => v.RunOnField, "RunOn"));
                d(this.BindValidation(ViewModel, v => v.ExpirationField, "ExpiryTime"));

                // For example, a ParameterCount of 0 shows the label, while 3 collapses it and
                // leaves the list visible.
                d(this.OneWayBind(ViewModel, vm => vm.ParameterCount, v => v.NoParametersLabel.Visibility, x => x == 0 ? Visibility.Visible : Visibility.Collapsed));

                d(this.OneWayBind(ViewModel, vm => vm.IsNewWebhook, v => v.UrlGroup.Visibility, x => x ? Visibility.Visible : Visibility.Collapsed));
                // When Uri is null, the null-conditional operator yields null instead of throwing,
                // so the field shows no text.
                d(this.OneWayBind(ViewModel, vm => vm.Uri, v => v.UrlField.Text, x => x?.AbsoluteUri));

                d(this.Bind(ViewModel, vm => vm.WebhookName, v => v.NameField.Text));
                d(this.Bind(ViewModel, vm => vm.ExpiryTime, v => v.ExpirationField.DateTimeValue));
                d(this.Bind(ViewModel, vm => vm.IsEnabled, v => v.IsEnabledField.SelectedItem));
                d(this.Bind(ViewModel, vm => vm.RunOn, v => v.RunOnField.SelectedItem));

                d(this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.OkButton));
                d(this.BindCommand(ViewModel, vm => vm.CopyWebhookUrl, v => v.CopyUrlButton));

                d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
            });
        }
    }
}
