/*
 * Shows the application's About dialog. The view model is stored in a WPF dependency property, and
 * the bindings are set up each time the window is activated: the version text, the license
 * document, the third-party notices link command, the OK button's Close command, and a two-way
 * DialogResult link. A click on the support hyperlink does not use WPF navigation. It is turned
 * into a run of the view model's OpenSupportWebPage command.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using NLog;
using ReactiveUI;
using Evmeto.RunbookStudio.ViewModels.AppMenu;

namespace Evmeto.RunbookStudio.Views.AppMenu
{
    /// <summary>
    /// Interaction logic for AboutRunbookStudioView.xaml
    /// </summary>
    public partial class AboutRunbookStudioView : Window, IViewFor<AboutViewModel>
    {
        /// <summary>
        /// Storing the view model in a dependency property raises WPF change notification when it
        /// is replaced, and WhenAnyValue and the OneWayBind calls depend on that.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ViewModelProperty =
            System.Windows.DependencyProperty.Register(nameof(ViewModel), typeof(AboutViewModel), typeof(AboutRunbookStudioView));

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // A value that is not an AboutViewModel makes this cast throw InvalidCastException.
            set { ViewModel = (AboutViewModel)value; }
        }

        public AboutViewModel ViewModel
        {
            get { return (AboutViewModel)GetValue(ViewModelProperty); }

            set { SetValue(ViewModelProperty, value); }
        }

        public AboutRunbookStudioView()
        {
            InitializeComponent();
            // Each binding is passed to d so that it is disposed when the window deactivates and
            // created again on the next activation.
            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                // This binding is two-way, so when the view model sets DialogResult, the result is
                // pushed to the window.
                d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
                d(this.OneWayBind(ViewModel, vm => vm.ProductVersion, v => v.Version.Text));
                d(this.OneWayBind(ViewModel, vm => vm.LicenseTerms, v => v.LicenseTermsTextBox.Document));
                d(this.OneWayBind(ViewModel, vm => vm.ThirdPartyNotices, v => v.ThirdPartyNoticesLink.Command));
                d(this.OneWayBind(ViewModel, vm => vm.Close, v => v.Ok.Command));
            });
        }

        private void Support_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Observable.Return emits one Unit and completes, so InvokeCommand runs
            // OpenSupportWebPage exactly once per click, subject to the command's CanExecute.
            Observable.Return<Unit>(Unit.Default)
                .InvokeCommand(ViewModel, x => x.OpenSupportWebPage);

            // Marking the event handled stops the navigation request from going on to other
            // handlers.
            e.Handled = true;
        }
    }
}
