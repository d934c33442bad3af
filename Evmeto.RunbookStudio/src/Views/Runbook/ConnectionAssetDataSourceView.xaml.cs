/*
 * Code-behind for a user control that edits a connection name. The view model is taken from
 * DataContext. On activation, the view attaches validation for ConnectionName, fills the
 * ConnectionName control from Connections, and binds its text both ways to the view model's
 * ConnectionName.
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
    /// Interaction logic for ConnectionAssetDataSourceView.xaml
    /// </summary>
    public partial class ConnectionAssetDataSourceView : UserControl, IViewFor<ConnectionAssetDataSourceViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(ConnectionAssetDataSourceViewModel), typeof(ConnectionAssetDataSourceView));

        public ConnectionAssetDataSourceView()
        {
            InitializeComponent();

            // A DataContext that is not a ConnectionAssetDataSourceViewModel, including null,
            // leaves ViewModel null.
            DataContextChanged += (sender, e) => { ViewModel = e.NewValue as ConnectionAssetDataSourceViewModel; };

            // Each binding is handed to d, so it is disposed when the control deactivates and
            // recreated on the next activation.
            this.WhenActivated(d =>
            {
                d(this.BindValidation(ViewModel, v => v.ConnectionName, nameof(ViewModel.ConnectionName)));
                d(this.OneWayBind(ViewModel, vm => vm.Connections, v => v.ConnectionName.ItemsSource));
                d(this.Bind(ViewModel, vm => vm.ConnectionName, x => x.ConnectionName.Text));
            });
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // A direct cast, so a value of the wrong type throws InvalidCastException here.
            set => ViewModel = (ConnectionAssetDataSourceViewModel)value;
        }

        public ConnectionAssetDataSourceViewModel ViewModel
        {
            get => (ConnectionAssetDataSourceViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }
    }
}
