/*
 * A WPF dialog for creating or editing a certificate asset, tied to its view model through
 * ReactiveUI. On activation it sets the view model as the data context, binds the OK button to the
 * save command, binds the input fields both ways and attaches validation to them. Whether an asset
 * already exists sets the title and whether the name is editable, and a PFX certificate type
 * enables the password and exportable controls. Clicking the file path box or the open-file
 * handler runs the view model's open-file command.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.Automation;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Automation
{
    /// <summary>
    /// Interaction logic for AddCertificateAssetView.xaml
    /// </summary>
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    public partial class AddCertificateAssetView : Window, IViewFor<AddCertificateAssetViewModel>
    {
        /// <summary>
        /// Backing store for ViewModel, so WhenAnyValue can observe when the view model is
        /// assigned.
        /// </summary>
        private static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel", typeof (AddCertificateAssetViewModel), typeof (AddCertificateAssetView));

        /// <summary>
        /// Initializes a new instance of the <see cref="AddCertificateAssetView"/> class.
        /// </summary>
        public AddCertificateAssetView()
        {
            InitializeComponent();

            // Puts keyboard focus on the name box once the window has loaded.
            Loaded += delegate
            {
                CertificateName.Focus();
            };

            // Each binding is handed to d so it is disposed when the view deactivates.
            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.OkButton));
                // A null asset means a new certificate, so the title reads "New Certificate" and
                // the name stays editable; an existing asset locks the name.
                d(this.OneWayBind(ViewModel, vm => vm.CertificateAsset, v => v.Title, x => (x == null ? "New Certificate" : "Edit Certificate")));
                d(this.OneWayBind(ViewModel, vm => vm.CertificateAsset, v => v.CertificateName.IsEnabled, x => (x == null)));
                // Only Pfx content enables the password and exportable controls; any other type,
                // such as Cert, disables both.
                d(this.OneWayBind(ViewModel, vm => vm.CertificateType, v => v.PasswordField.IsEnabled, x => x == X509ContentType.Pfx));
                d(this.OneWayBind(ViewModel, vm => vm.CertificateType, v => v.IsExportable.IsEnabled, x => x == X509ContentType.Pfx));

                d(this.OneWayBind(ViewModel, vm => vm.FilePath, v => v.FilePath.ToolTip));

                d(this.BindValidation(ViewModel, vm => vm.CertificateName, v => v.CertificateName));
                d(this.BindValidation(ViewModel, vm => vm.Password, v => v.PasswordField));
                d(this.BindValidation(ViewModel, vm => vm.Description, v => v.Description));
                d(this.BindValidation(ViewModel, vm => vm.FilePath, v => v.FilePathDecorator));

                d(this.Bind(ViewModel, vm => vm.CertificateName, v => v.CertificateName.Text));
                d(this.Bind(ViewModel, vm => vm.Description, v => v.Description.Text));
                d(this.Bind(ViewModel, vm => vm.FilePath, v => v.FilePath.Text));
                d(this.Bind(ViewModel, vm => vm.Password, v => v.PasswordField.Password));

                d(this.Bind(ViewModel, vm => vm.IsExportable, v => v.IsExportable.IsChecked));

                // Binding DialogResult lets the view model close the modal dialog by setting it.
                d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));

                // Only clicks that land on the FilePath box itself run the file picker command.
                d(this.Events().MouseLeftButtonDown
                    .Where(x => x.OriginalSource.Equals(FilePath))
                    .InvokeCommand(ViewModel, x => x.OpenFile));
            });
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = (AddCertificateAssetViewModel) value; }
        }

        public AddCertificateAssetViewModel ViewModel
        {
            get { return (AddCertificateAssetViewModel) GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        private void OpenFile_OnClick(object sender, RoutedEventArgs e)
        {
            // Subscribing runs the command, and the empty error handler keeps a failure from being
            // rethrown here.
            ViewModel.OpenFile.Execute().Subscribe(
                _ => {},
                _ => {});

            PasswordField.Focus();
        }
    }
}
