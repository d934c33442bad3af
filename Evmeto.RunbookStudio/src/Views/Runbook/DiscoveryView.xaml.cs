/*
 * Hosts the discovery screen as a WPF user control whose view model follows its DataContext. When
 * activated, it wires three buttons to view-model commands, fills the smart-properties list and
 * the connection picker, and keeps the selected connection in sync both ways. Each binding is
 * passed to d, so it is disposed when the control deactivates.
 */
using System.Windows;
using System.Windows.Controls;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    public partial class DiscoveryView : UserControl, IViewFor<DiscoveryViewModel>
    {
        public DiscoveryView()
        {
            InitializeComponent();

            // A DataContext that is not a DiscoveryViewModel sets ViewModel to null.
            DataContextChanged += (s, e) => ViewModel = e.NewValue as DiscoveryViewModel;

            this.WhenActivated(d =>
            {
                // Pushes ViewModel back into DataContext; with the handler above this settles,
                // since both carry the same object.
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                d(this.BindCommand(ViewModel, vm => vm.Add, v => v.AddButton));
                d(this.BindCommand(ViewModel, vm => vm.Update, v => v.RefreshButton));
                d(this.BindCommand(ViewModel, vm => vm.Reset, v => v.ResetButton));
                d(this.OneWayBind(ViewModel, vm => vm.SmartProperties, v => v.SmartProperties.ItemsSource));
                d(this.OneWayBind(ViewModel, vm => vm.Connections, v => v.Connection.ItemsSource));
                // Two-way: picking an item writes Connection, and changing Connection moves the
                // selection.
                d(this.Bind(ViewModel, vm => vm.Connection, v => v.Connection.SelectedItem));
            });
        }

        object IViewFor.ViewModel
        {
            get => ViewModel; set => ViewModel = (DiscoveryViewModel)value;
        }

        public DiscoveryViewModel ViewModel
        {
            get => GetValue(ViewModelProperty) as DiscoveryViewModel;
            set => SetValue(ViewModelProperty, value);
        }

        /// <summary>
        /// Registered without metadata, so ViewModel defaults to null until set.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(DiscoveryViewModel), typeof(DiscoveryView));
    }
}
