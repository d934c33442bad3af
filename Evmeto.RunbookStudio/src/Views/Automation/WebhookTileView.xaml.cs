/*
 * Shows one webhook as a tile with its name and expiry time, and wires the delete and edit buttons
 * to the tile view model's Delete and Update commands. Bindings are created when the view
 * activates and disposed with it.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using Evmeto.RunbookStudio.ViewModels.SharedResources;

namespace Evmeto.RunbookStudio.Views.Automation
{
    public partial class WebhookTileView : UserControl, IViewFor<WebhookTileViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(WebhookTileViewModel), typeof(WebhookTileView));

        public WebhookTileView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                // Here the view model is not taken from DataContext; it flows the other way, from
                // ViewModel into DataContext.
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Name, v => v.NameField.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ExpiryTime, v => v.ExpirationField.Text).DisposeWith(disposables);

                // Delete and Update are the same commands the list view invokes from the keyboard
                // and double-click.
                this.BindCommand(ViewModel, vm => vm.Delete, x => x.DeleteButton)
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.Update, x => x.EditButton)
                    .DisposeWith(disposables);
            });
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // A value of any other type makes the cast throw InvalidCastException.
            set => ViewModel = (WebhookTileViewModel)value;
        }

        public WebhookTileViewModel ViewModel
        {
            get => (WebhookTileViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }
    }
}
