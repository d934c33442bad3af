/*
 * Shows the explorer's panels as groups of an OutlookBar and keeps the selected group in step with
 * the view model's SelectedIndex, translating through the two helpers.
 */
using System.Linq;
using System.Reactive.Disposables;
using Infragistics.Windows.OutlookBar;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Interaction logic for ExplorerView.xaml
    /// </summary>
    public partial class ExplorerView
    {
        public ExplorerView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.OneWayBind(ViewModel, vm => vm.Panels, v => v.Panels.GroupsSource));
                // The selected panel index maps to the OutlookBar group at that index and back.
                d(this.Bind(ViewModel, vm => vm.SelectedIndex, v => v.Panels.SelectedGroup, GetGroupAt, IndexOf));
            });
        }

        private OutlookBarGroup GetGroupAt(int index)
        {
            // An index outside the groups, such as -1 or Groups.Count, gives no group instead of
            // throwing from ElementAt.
            return index < 0 || index >= Panels.Groups.Count ? null : Panels.Groups.ElementAt(index);
        }

        private int IndexOf(OutlookBarGroup group)
        {
            // A group's index follows its current position in Groups.
            return Panels.Groups.IndexOf(group);
        }
    }
}
