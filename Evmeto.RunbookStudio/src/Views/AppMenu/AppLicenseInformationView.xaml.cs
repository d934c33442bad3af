/*
 * Shows app license details for its view model. On activation it binds the server and client ids
 * and five license commands. It also subscribes to LicenseStatus so that UpdateHeader rebuilds the
 * header for each observed status. UpdateHeader first clears the header and hides all three icons.
 * It then shows exactly one icon with a matching message: error when the status is null, invalid
 * or expired, warning when expiry is near, and valid otherwise.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.AppMenu
{
    /// <inheritdoc />
    /// <summary>
    /// Interaction logic for AppLicenseInformationView.xaml
    /// </summary>
    public partial class AppLicenseInformationView
    {
        public AppLicenseInformationView()
        {
            InitializeComponent();

            this.WhenActivated(cleanUp =>
            {
                // The view model is pushed into DataContext so that bindings declared in the XAML
                // can also reach it.
                this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.ServerId, v => v.ServerIdText.Text).DisposeWith(cleanUp);
                this.OneWayBind(ViewModel, vm => vm.ClientId, v => v.ClientIdText.Text).DisposeWith(cleanUp);

                this.BindCommand(ViewModel, vm => vm.AddLicense, v => v.AddLicenseButton).DisposeWith(cleanUp);
                this.BindCommand(ViewModel, vm => vm.RequestClientLicense, v => v.RequestClientLicenseButton).DisposeWith(cleanUp);
                this.BindCommand(ViewModel, vm => vm.RequestServerLicense, v => v.RequestServerLicenseButton).DisposeWith(cleanUp);
                this.BindCommand(ViewModel, vm => vm.CopyServerIdToClipboard, v => v.CopyServerIdButton).DisposeWith(cleanUp);
                this.BindCommand(ViewModel, vm => vm.CopyClientIdToClipboard, v => v.CopyClientIdButton).DisposeWith(cleanUp);

                // Each LicenseStatus value observed through the ViewModel path re-renders the
                // header. All of these subscriptions are disposed when the view deactivates.
                this.WhenAnyValue(x => x.ViewModel.LicenseStatus).Subscribe(UpdateHeader).DisposeWith(cleanUp);
            });
        }

        /// <summary>
        /// Builds the header as a sequence of inlines, with the license type and expiration date in
        /// bold runs.
        /// </summary>
        private void UpdateHeader(Services.Core.AppLicenseStatus licenseStatus)
        {
            // Resetting the text and icons first keeps messages and icons from earlier calls from
            // piling up.
            Header.Inlines.Clear();
            ErrorIcon.Visibility = Visibility.Collapsed;
            WarningIcon.Visibility = Visibility.Collapsed;
            ValidIcon.Visibility = Visibility.Collapsed;
            
            // A null status is handled the same as an invalid one. The early return means
            // ExpirationDate and LicenseType are never read in that case.
            if (licenseStatus == null || !licenseStatus.IsValid)
            {
                ErrorIcon.Visibility = Visibility.Visible;
                Header.Inlines.Add("No valid Runbook Studio licenses could be found.");
                return;
            }

            // The "D" format is the long date pattern of the current UI culture. The expired
            // branch does not use this string.
            var expirationDateString = licenseStatus.ExpirationDate.ToString("D", System.Globalization.CultureInfo.CurrentCulture) ?? "-";
            // Expiry is checked before near-expiry, so a status flagged as both shows the error
            // icon and the expired message.
            if (licenseStatus.IsExpired)
            {
                ErrorIcon.Visibility = Visibility.Visible;
                Header.Inlines.Add("Your Runbook Studio ");
                Header.Inlines.Add(new System.Windows.Documents.Run(licenseStatus.LicenseType) { FontWeight = FontWeights.Bold });
                Header.Inlines.Add(" license has expired.");
            }
            else if (licenseStatus.IsNearingExpiration)
            {
                WarningIcon.Visibility = Visibility.Visible;
                Header.Inlines.Add("Your Runbook Studio ");
                Header.Inlines.Add(new System.Windows.Documents.Run(licenseStatus.LicenseType) { FontWeight = FontWeights.Bold });
                Header.Inlines.Add(" license is valid but expires on ");
                Header.Inlines.Add(new System.Windows.Documents.Run(expirationDateString) { FontWeight = FontWeights.Bold });
                Header.Inlines.Add(".");
            }
            else
            {
                ValidIcon.Visibility = Visibility.Visible;
                Header.Inlines.Add("Your Runbook Studio ");
                Header.Inlines.Add(new System.Windows.Documents.Run(licenseStatus.LicenseType) { FontWeight = FontWeights.Bold });
                Header.Inlines.Add(" license is valid and will expire on ");
                Header.Inlines.Add(new System.Windows.Documents.Run(expirationDateString) { FontWeight = FontWeights.Bold });
                Header.Inlines.Add(".");
            }
        }
    }
}
