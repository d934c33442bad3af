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

            // Group views are generated from a list's items, so DataContext is the only way they
            // receive their view model.
            this.DataContextChanged += (s, e) =>
            {
                ViewModel = e.NewValue as RecentFileGroupViewModel;
            };

            this.WhenActivated(d =>
            {
                // Writes ViewModel back into DataContext so RecentFilesList and other bindings in
                // the XAML resolve against the same group.
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                // Only the header is bound here; RecentFilesList takes its items from the XAML
                // bindings against DataContext.
                d(this.OneWayBind(ViewModel, vm => vm.Name, v => v.HeaderText.Text));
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
