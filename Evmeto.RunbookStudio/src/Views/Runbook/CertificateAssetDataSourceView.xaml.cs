/*
 * Code-behind for a user control that edits a certificate name. The view model arrives through
 * DataContext. While the control is active, its CertificateName control lists the view model's
 * Certificates, shows validation for the CertificateName property, and edits that property in both
 * directions.
 */
using System.Windows;
using System.Windows.Controls;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;
using ReactiveUI.Wpf;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    /// <summary>
    /// Interaction logic for CertificateAssetDataSourceView.xaml
    /// </summary>
    public partial class CertificateAssetDataSourceView : UserControl, IViewFor<CertificateAssetDataSourceViewModel>
    {
        /// <summary>
        /// Backing store for ViewModel. No metadata is given, so it defaults to null until a view
        /// model is assigned.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(CertificateAssetDataSourceViewModel), typeof(CertificateAssetDataSourceView));

        public CertificateAssetDataSourceView()
        {
            InitializeComponent();

            // The as cast turns a DataContext of any other type into a null ViewModel instead of
            // throwing.
            DataContextChanged += (sender, e) => { ViewModel = e.NewValue as CertificateAssetDataSourceViewModel; };

            this.WhenActivated(d => 
            {
                d(this.OneWayBind(ViewModel, vm => vm.Certificates, v => v.CertificateName.ItemsSource));
                d(this.BindValidation(ViewModel, v => v.CertificateName, nameof(ViewModel.CertificateName)));
                d(this.Bind(ViewModel, vm => vm.CertificateName, x => x.CertificateName.Text));
            });
        }
        
        object IViewFor.ViewModel
        {
            get => ViewModel;
            // This is a direct cast, so assigning an object of another type through the interface
            // throws, unlike the DataContext path.
            set => ViewModel = (CertificateAssetDataSourceViewModel) value;
        }

        public CertificateAssetDataSourceViewModel ViewModel
        {
            get => (CertificateAssetDataSourceViewModel) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }
    }
}
