/*
 * A ReactiveUI WPF dialog window that takes its caption, icon, message, default button text and
 * the visibility of its No and Cancel buttons from MessageBoxViewModel. Its three buttons run the
 * view model's Default, Cancel and No commands. DialogResult is bound both ways, so a result set
 * by a command or by the Escape key reaches both the window and the view model.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Evmeto.RunbookStudio.Converters;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.ViewModels;
using ReactiveUI;
using Key = System.Windows.Input.Key;

namespace Evmeto.RunbookStudio.Views
{
    /// <summary>
    /// Interaction logic for MessageBoxView.xaml
    /// </summary>
    public partial class MessageBoxView : ReactiveWindow<MessageBoxViewModel>
    {
        public MessageBoxView()
        {
            InitializeComponent();

            // Everything registered with cleanup is disposed when the window deactivates.
            this.WhenActivated(cleanup =>
            {
                // Copying the view model into DataContext lets plain XAML bindings in
                // MessageBoxView.xaml resolve against it as well.
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanup);

                this.BindCommand(ViewModel, vm => vm.Default, v => v.DefaultButton)
                    .DisposeWith(cleanup);

                this.BindCommand(ViewModel, vm => vm.Cancel, v => v.CancelButton)
                    .DisposeWith(cleanup);

                this.BindCommand(ViewModel, vm => vm.No, v => v.NoButton)
                    .DisposeWith(cleanup);

                this.OneWayBind(ViewModel, vm => vm.Caption, v => v.Title)
                    .DisposeWith(cleanup);

                this.OneWayBind(ViewModel, vm => vm.IconUri, v => v.IconImage.Source, new ImageSourceStringConverter())
                    .DisposeWith(cleanup);

                this.OneWayBind(ViewModel, vm => vm.Message, v => v.MessageText.Text)
                    .DisposeWith(cleanup);

                this.OneWayBind(ViewModel, vm => vm.DefaultButtonText, v => v.DefaultButton.Content)
                    .DisposeWith(cleanup);

                this.OneWayBind(ViewModel, vm => vm.ShowNoButton, vm => vm.NoButton.Visibility, new BoolToVisibilityConverter());

                this.OneWayBind(ViewModel, vm => vm.ShowCancelButton, vm => vm.CancelButton.Visibility, new BoolToVisibilityConverter())
                    .DisposeWith(cleanup);


                // Two-way so that a command setting DialogResult on the view model reaches the
                // window, which closes a modal window in WPF.
                this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult)
                    .DisposeWith(cleanup);
            });
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            this.RemoveIcon();
        }

        private void MessageBoxView_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Escape only counts as a cancel when the close button is not hidden.
            if (e.Key == Key.Escape && !ViewModel.HideCloseButton)
            {
                // Goes through the two-way binding, so the view model also sees false.
                DialogResult = false;
            }
        }
    }
}
