/*
 * Code-behind for a toolbox control that shows a searchable resource tree and lets the user drag
 * activities onto a diagram. Its view model comes from DataContext changes or the ViewModel
 * dependency property. Once the view is activated, bindings copy the view model into DataContext,
 * feed the tree's items and keep the search box text in sync both ways. A drop on the diagram asks
 * the dragged element's activity factory to add itself at the drop point, and the tree's context
 * menu is filled from the active item's type.
 */
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Controls.Menus;
using Infragistics.DragDrop;
using ReactiveUI;
using Splat;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels;
using Evmeto.RunbookStudio.ViewModels.Automation;

namespace Evmeto.RunbookStudio.Views
{
    public partial class ToolboxView : UserControl, IViewFor<ToolboxViewModel>
    {
        public ToolboxView()
        {
            InitializeComponent();

            // A DataContext that is not a ToolboxViewModel sets ViewModel to null.
            DataContextChanged += (s, e) => ViewModel = e.NewValue as ToolboxViewModel;

            // Each binding is passed to d so it is disposed when the view deactivates.
            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.OneWayBind(ViewModel, vm => vm.VisibleResources, v => v.ResourceTree.ItemsSource));
                d(this.Bind(ViewModel, vm => vm.SearchText, v => v.SearchText.Text));
            });
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // The cast throws for any non-null value that is not a ToolboxViewModel.
            set { ViewModel = (ToolboxViewModel)value; }
        }

        public ToolboxViewModel ViewModel
        {
            get { return (ToolboxViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        private void DragSource_Drop(object sender, DropEventArgs e)
        {
            // Any failed check here silently ignores the drop.
            var xamDiagram = e.DropTarget as Infragistics.Controls.Charts.XamDiagram;
            if (xamDiagram == null)
                return;

            var sourceElement = e.DragSource as FrameworkElement;
            if (sourceElement == null)
                return;

            var activityFactory = sourceElement.DataContext as IRunbookActivityFactory;
            if (activityFactory == null)
                return;

            var point = e.GetPosition(xamDiagram);
            // Shifts the point up and left, so a drop at (100, 50) becomes (90, 40) before
            // conversion to world coordinates.
            point.Offset(-10, -10);

            // A single-value observable makes InvokeCommand run AddToRunbook once with the world
            // point, provided the command can execute.
            Observable.Return(xamDiagram.ViewportToWorld(point))
                .InvokeCommand(activityFactory, x => x.AddToRunbook);
        }

        /// <summary>
        /// The menu is rebuilt each time it opens, with the commands of the active item; an item
        /// with none opens no menu.
        /// </summary>
        private void ResourceTree_OnContextMenuOpening(object sender, OpeningEventArgs e)
        {
            // Clearing first drops entries from the previous opening; the separate checks below
            // give an item matching several types every matching entry.
            var builder = new ContextMenuBuilder(sender as XamContextMenu).Clear();
            var item = this.ResourceTree.ActiveDataItem;

            if (item is FavoriteActivityViewModel favorite)
            {
                builder.AddMenuItem("Remove from Favorites", favorite.RemoveFromFavorites);
            }

            if (item is PowerShellCommandViewModel command)
            {
                builder.AddMenuItem("Add to Favorites", command.AddToFavorites);
            }

            if (item is PowerShellViewModel powerShell)
            {
                builder.AddMenuItem("Collapse All", powerShell.CollapseAll);
            }

            if (item is SmartCmdletsViewModel smartCmdlets)
            {
                builder.AddMenuItem("Collapse All", smartCmdlets.CollapseAll);
            }
        }

        /// <summary>
        /// Registered without metadata, so ViewModel defaults to null.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(ToolboxViewModel), typeof(ToolboxView));
    }
}
