/*
 * Shows the view model's groups in an outlook bar and keeps the selected group in step with the
 * integer SelectedGroupIndex. GetGroupAt converts an index to a group for the view, and IndexOf
 * converts a group back to an index for the view model.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using Infragistics.Windows.OutlookBar;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels;
using Evmeto.RunbookStudio.ViewModels.Automation;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views
{
    public partial class GroupCollectionView : ReactiveUserControl<GroupCollectionViewModel>
    {
        public GroupCollectionView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.OneWayBind(ViewModel, vm => vm.Groups, v => v.Groups.GroupsSource));
                // The first converter runs from view model to view, and the second from view to
                // view model.
                d(this.Bind(ViewModel, vm => vm.SelectedGroupIndex, v => v.Groups.SelectedGroup, GetGroupAt, IndexOf));
            });
        }

        private OutlookBarGroup GetGroupAt(int index)
        {
            var groupCount = this.Groups.Groups.Count;

            // -1 and out-of-range indexes mean no selection, so they yield null. For example,
            // index 3 with 3 groups returns null.
            if (index == -1 || groupCount <= index)
            {
                return null;
            }

            return this.Groups.Groups?.ElementAt(index);
        }

        private int IndexOf(OutlookBarGroup group)
        {
            // A group not in the collection gives -1, which GetGroupAt maps back to null.
            return this.Groups.Groups.IndexOf(group);
        }
    }
}
