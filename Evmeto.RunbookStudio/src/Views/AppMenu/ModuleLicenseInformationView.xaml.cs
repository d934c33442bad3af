/*
 * Lists module licenses for the view model and binds the selected entry both ways. Both AddLicense
 * and RequestLicense are bound to their buttons. A double-click or the Enter key asks the view
 * model to show details for the active license.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.AppMenu
{
    /// <summary>
    /// Interaction logic for ModuleLicenseInformationView.xaml
    /// </summary>
    public partial class ModuleLicenseInformationView
    {
        public ModuleLicenseInformationView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.ViewModel));
                d(this.OneWayBind(ViewModel, vm => vm.ModuleLicenses, v => v.ModuleLicenseList.DataSource));
                // This two-way binding keeps ActiveModuleLicense in step with the list selection,
                // which both handlers below rely on.
                d(this.Bind(ViewModel, vm => vm.ActiveModuleLicense, v => v.ModuleLicenseList.ActiveDataItem));

                d(this.BindCommand(ViewModel, vm => vm.AddLicense, v => v.AddLicenseButton));
                d(this.BindCommand(ViewModel, vm => vm.RequestLicense, v => v.RequestLicenseButton));
            });
        }

        private void ModuleLicenseList_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The selection is read from the view model rather than from the event arguments.
            // Nothing happens when no license is active.
            var selectedLicense = ViewModel.ActiveModuleLicense;
            if (selectedLicense != null)
            {
                ViewModel.ShowLicenseInformation(selectedLicense);
            }
        }

        private void ModuleLicenseList_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Keys other than Enter are ignored and the event is left unhandled.
            if (e.Key != Key.Enter)
            {
                return;
            }

            var selectedLicense = ViewModel.ActiveModuleLicense;

            if (selectedLicense == null)
            {
                return;
            }

            ViewModel.ShowLicenseInformation(selectedLicense);
        }
    }

    /// <summary>
    /// Gives the view a closed, non-generic ReactiveUserControl base typed to the module license
    /// view model, since XAML cannot name a generic base type directly.
    /// </summary>
    public abstract class ModuleLicenseInformationViewBase : ReactiveUI.ReactiveUserControl<ViewModels.AppMenu.ModuleLicenseInformationViewModel> { }
}
