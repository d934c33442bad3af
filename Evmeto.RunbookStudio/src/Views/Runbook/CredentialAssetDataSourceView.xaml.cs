/*
 * Code-behind for a user control that edits a credential name. DataContext supplies the view
 * model. During activation, the view attaches validation for CredentialName, fills the
 * CredentialName control from Credentials, and binds its text two ways to the CredentialName
 * property.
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
    /// Interaction logic for CredentialAssetDataSourceView.xaml
    /// </summary>
    public partial class CredentialAssetDataSourceView : UserControl, IViewFor<CredentialAssetDataSourceViewModel>
    {
        /// <summary>
        /// Dependency property holding the view model. It has no default metadata, so its value
        /// starts out null.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(CredentialAssetDataSourceViewModel), typeof(CredentialAssetDataSourceView));

        public CredentialAssetDataSourceView()
        {
            InitializeComponent();

            // The as cast yields null for any other DataContext type, so the view ends up with no
            // view model rather than an exception.
            DataContextChanged += (sender, e) => { ViewModel = e.NewValue as CredentialAssetDataSourceViewModel; };

            this.WhenActivated(d =>
            {
                // These three bindings live only while the view is active, because each is passed
                // to d for disposal on deactivation.
                d(this.BindValidation(ViewModel, v => v.CredentialName, nameof(ViewModel.CredentialName)));
                d(this.OneWayBind(ViewModel, vm => vm.Credentials, v => v.CredentialName.ItemsSource));
                d(this.Bind(ViewModel, vm => vm.CredentialName, x => x.CredentialName.Text));
            });
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (CredentialAssetDataSourceViewModel)value;
        }

        public CredentialAssetDataSourceViewModel ViewModel
        {
            get => (CredentialAssetDataSourceViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }
    }
}
