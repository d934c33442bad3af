/*
 * Shows one group of recent files, with the group's Name as a header and its RecentFiles as the
 * items of a list. ViewModel is taken from DataContext whenever that changes. The bindings are
 * made on activation and disposed on deactivation.
 */
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using ReactiveUI;
using System.Windows;
using System.Windows.Controls;

namespace Evmeto.RunbookStudio.Views.AppMenu
{
    /// <summary>
    /// Interaction logic for RecentFileGroupView.xaml
    /// </summary>
    public partial class RecentFileGroupView : IViewFor<RecentFileGroupViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(RecentFileGroupViewModel), typeof(RecentFileGroupView));

        public RecentFileGroupView()
        {
            InitializeComponent();

            this.DataContextChanged += (s, e) =>
            {
                // A DataContext that is not a RecentFileGroupViewModel sets ViewModel to null
                // rather than throwing.
                ViewModel = e.NewValue as RecentFileGroupViewModel;
            };

            this.WhenActivated(d =>
            {
                // Writes ViewModel back into DataContext so DataContext and ViewModel stay the
                // same group.
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.OneWayBind(ViewModel, vm => vm.Name, v => v.HeaderText.Text));
                // The list receives the view model's collection itself as ItemsSource, so later
                // additions or removals show only if that collection raises change notifications.
                d(this.OneWayBind(ViewModel, vm => vm.RecentFiles, v => v.RecentFilesList.ItemsSource));
            });
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (RecentFileGroupViewModel)value;
        }

        public RecentFileGroupViewModel ViewModel
        {
            get => (RecentFileGroupViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }
    }
}
