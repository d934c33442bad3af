/*
 * WPF dialog window showing application and module license information from a
 * LicenseInformationViewModel held in a dependency property. When the window is activated, the Ok
 * button's command and the view models of two child views are bound one-way from it, and
 * DialogResult is bound two-way. All bindings are released when the window is deactivated.
 */
using System.Reactive.Disposables;
using System.Windows;
using ReactiveUI;
using Evmeto.RunbookStudio.ViewModels.BackstageView.AccountSettings;
using System.Windows.Interop;

namespace Evmeto.RunbookStudio.Views.AppMenu
{
    /// <summary>
    /// Interaction logic for LicenseInformationView.xaml
    /// </summary>
    public partial class LicenseInformationView
        : Window, IViewFor<LicenseInformationViewModel>
    {
        /// <summary>
        /// Backing store for ViewModel, so it can be set through WPF binding as well as directly.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
          nameof(ViewModel),
          typeof(LicenseInformationViewModel),
          typeof(LicenseInformationView));

        public LicenseInformationView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.ViewModel));
                d(this.OneWayBind(
                    this.ViewModel,
                    vm => vm.Close,
                    v => v.Ok.Command));

                d(this.OneWayBind(
                    this.ViewModel,
                    vm => vm.ApplicationLicenseInformation,
                    v => v.ApplicationLicenseInformation.ViewModel));

                d(this.OneWayBind(
                    this.ViewModel,
                    vm => vm.ModuleLicenseInformation,
                    v => v.ModuleLicenseInformation.ViewModel));

                // Two-way binding: when the view model sets DialogResult, the window's
                // DialogResult follows, which in WPF closes a window opened with ShowDialog.
                d(this.Bind(this.ViewModel, vm => vm.DialogResult, v => v.DialogResult));
            });
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // A value of any other type throws InvalidCastException, while null clears the view
            // model.
            set => ViewModel = (LicenseInformationViewModel)value;
        }

        public LicenseInformationViewModel ViewModel
        {
            get => (LicenseInformationViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }
    }
}
