/*
 * Options page whose only binding links the refresh interval number box two-way to the view
 * model's RefreshInterval while the control is active.
 */
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using ReactiveUI;
using System.Windows.Controls;

namespace Evmeto.RunbookStudio.Views.AppMenu
{
    /// <summary>
    /// Interaction logic for AzureOptionsView.xaml
    /// </summary>
    public partial class AzureOptionsView : UserControl, IViewFor<AzureOptionsViewModel>
    {
        /// <summary>
        /// This dependency property holds the view model so WPF change notification reaches
        /// ReactiveUI bindings.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ViewModelProperty =
            System.Windows.DependencyProperty.Register(nameof(ViewModel), typeof(AzureOptionsViewModel), typeof(AzureOptionsView));

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // A value of any other type makes this cast throw InvalidCastException.
            set { ViewModel = (AzureOptionsViewModel)value; }
        }

        public AzureOptionsViewModel ViewModel
        {
            get { return (AzureOptionsViewModel)GetValue(ViewModelProperty); }

            set { SetValue(ViewModelProperty, value); }
        }

        public AzureOptionsView()
        {
            InitializeComponent();
            this.WhenActivated(d =>
            {
                // Unlike the other option views, this one does not set DataContext from ViewModel.
                d(this.Bind(ViewModel, vm => vm.RefreshInterval, v => v.RefreshIntervalBox.Value));
            });
        }
    }
}
