/*
 * Open menu panel that shows a details view fed from the view model's Details and a browse button
 * bound to the Browse command. Unlike the other menu views here, DataContext changes are not
 * copied into ViewModel, so ViewModel has to be set through the property for the bindings to have
 * a source.
 */
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using ReactiveUI;
using System.Windows;
using System.Windows.Controls;

namespace Evmeto.RunbookStudio.Views.AppMenu
{
    /// <summary>
    /// Interaction logic for OpenMenuView
    /// </summary>
    public partial class OpenMenuView : IViewFor<OpenMenuViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(OpenMenuViewModel), typeof(OpenMenuView));

        public OpenMenuView()
        {
            InitializeComponent();

            IsVisibleChanged += (s, e) =>
            {
                // Runs on every visibility change, hiding as well as showing, so the recent files
                // choice is selected again whenever the panel comes back.
                RecentFilesButton.IsChecked = true;
            };

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.OneWayBind(ViewModel, v => v.Details, v => v.Details.ViewModel));
                d(this.BindCommand(ViewModel, vm => vm.Browse, v => v.BrowseButton));
            });
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (OpenMenuViewModel)value;
        }

        public OpenMenuViewModel ViewModel
        {
            get => (OpenMenuViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }
    }
}
