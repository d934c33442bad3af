/*
 * Binds a certificate asset editing dialog to its view model on activation: certificate details
 * are shown read-only, the description and dialog result bind both ways, and two buttons run the
 * copy and save commands. Each binding is handed to the activation's disposal callback.
 */
using System.Globalization;
using System.Windows;
using Evmeto.RunbookStudio.ViewModels.Automation;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Automation
{
	public partial class UpdateCertificateAssetView
	{
		public UpdateCertificateAssetView()
		{
			InitializeComponent();

			this.WhenActivated( d =>
			{
				d( this.WhenAnyValue( x => x.ViewModel ).BindTo( this, x => x.DataContext ) );
				d( this.OneWayBind( ViewModel, vm => vm.CertificateName, v => v.CertificateNameField.Text ) );
				d( this.OneWayBind( ViewModel, vm => vm.Thumbprint, v => v.ThumbprintField.Text ) );
				// A null expiration is shown as Never; otherwise the invariant-culture general
				// format is used, so the text does not change with the user's locale.
				d( this.OneWayBind( ViewModel, vm => vm.Expiration, v => v.ExpirationField.Text, x => x?.ToString( "G", CultureInfo.InvariantCulture ) ?? "Never" ) );
				d( this.OneWayBind( ViewModel, vm => vm.IsExportable, v => v.ExportableField.Text, null, new Converters.BoolToYesNoConverter() ) );
				d( this.Bind( ViewModel, vm => vm.Description, v => v.DescriptionField.Text ) );
				d( this.Bind( ViewModel, vm => vm.DialogResult, v => v.DialogResult ) );
				d( this.BindCommand( ViewModel, vm => vm.CopyThumprint, v => v.CopyThumbprintButton ) );
				d( this.BindCommand( ViewModel, vm => vm.SaveAndClose, v => v.SaveButton ) );
			} );
		}
	}
}
