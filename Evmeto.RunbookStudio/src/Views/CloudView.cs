/*
 * Shows a tree of cloud automation resources and turns keyboard, mouse, context-menu and
 * drag-and-drop gestures on it into view-model commands. ViewModel and DataContext are mirrored
 * both ways: DataContextChanged sets ViewModel, and activation binds ViewModel back into
 * DataContext along with the tree items and search text. The drag enter, leave and drop handlers
 * are attached to the drag source element when a node drag starts and removed when it ends, so
 * they only run during a drag. A drop on a tree node copies an asset into a collection, and a drop
 * on a diagram adds a runbook activity at the drop point.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using EnsureThat;
using Infragistics.Controls.Charts;
using Infragistics.Controls.Menus;
using Infragistics.DragDrop;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels;
using Evmeto.RunbookStudio.ViewModels.Automation;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using Evmeto.RunbookStudio.ViewModels.SharedResources;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views
{
    /// <summary>
    /// Closes the generic ReactiveUserControl over CloudViewModel as a non-generic type.
    /// </summary>
    public abstract class CloudViewBase : ReactiveUserControl<CloudViewModel>
    {
    }

    public partial class CloudView
    {
        public CloudView()
        {
            InitializeComponent();

            // A DataContext of any other type makes the `as` cast yield null, which clears
            // ViewModel.
            this.DataContextChanged += (s, e) =>
            {
                ViewModel = e.NewValue as CloudViewModel;
            };

            this.WhenActivated(d =>
            {
                // Each binding is registered with d, so it is disposed when the view deactivates.
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.OneWayBind(ViewModel, vm => vm.Resources, v => v.ResourceTree.ItemsSource));
                d(this.Bind(ViewModel, vm => vm.SearchText, v => v.SearchText.Text));
            });
        }

        /// <summary>
        /// Return and Delete on an active asset run its CreateOrUpdate or Delete command and return
        /// without calling base, so the key goes no further. Any other key, or an active item that
        /// is not an asset, goes to base. Ensure throws on a null argument.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            Ensure.That(e, nameof(e)).IsNotNull();

            if (this.ResourceTree.ActiveDataItem is AutomationAssetViewModel item)
            {
                switch (e.Key)
                {
                    case Key.Return:
                        // Execute returns a cold observable, so the command does nothing until it
                        // is subscribed.
                        item.CreateOrUpdate.Execute().Subscribe();
                        return;

                    case Key.Delete:
                        item.Delete.Execute().Subscribe();
                        return;
                }
            }

            base.OnKeyDown(e);
        }

        /// <summary>
        /// Copies only when the dragged node holds an asset, the target node holds an asset
        /// collection, and CanCopy accepts that pair. Otherwise it returns quietly, and drag-enter
        /// applies the same test to choose the cursor.
        /// </summary>
        private static async Task CopyAutomationAssetAsync(XamDataTreeNodeControl dragSource, XamDataTreeNodeControl dropTarget)
        {
            if (!(dragSource.Content is AutomationAssetViewModel source))
            {
                return;
            }

            if (!(dropTarget.Content is IAutomationAssetCollection target))
            {
                return;
            }

            if (source.CanCopy(target))
            {
                await source.CopyAssetAsync(target);
            }
        }


        private static void ResourceTree_OnDragLeave(object sender, DragDropEventArgs e)
        {
            // Drops any cursor template that drag-enter set, so it does not carry over to the next
            // element.
            e.DropNotAllowedCursorTemplate = null;
        }

        /// <summary>
        /// Handles two drop cases. A tree-node target is tried first and always ends handling, even
        /// when no copy happens. Otherwise the drop element's TemplatedParent must be a diagram and
        /// the dragged content an activity factory.
        /// </summary>
        private async void ResourceTree_OnDragDrop(object sender, DropEventArgs e)
        {
            var dragSource = e.DragSource as XamDataTreeNodeControl;
            if (dragSource == null)
            {
                return;
            }

            var dropTarget = e.DropTarget as FrameworkElement;
            if (dropTarget == null)
            {
                return;
            }

            if (dropTarget is XamDataTreeNodeControl dropNodeControl)
            {
                await CopyAutomationAssetAsync(dragSource, dropNodeControl);
                return;
            }

            var diagram = dropTarget.TemplatedParent as XamDiagram;
            if (diagram != null)
            {
                var dropPoint = e.GetPosition(diagram);

                // For example, a drop at (110, 60) becomes (100, 50) before conversion.
                dropPoint.Offset(-10, -10); // Approximate centre of click point

                // AddToRunbook receives the position in the diagram's own coordinates rather than
                // in the visible viewport.
                var locationInWorld = diagram.ViewportToWorld(dropPoint);

                if (!(dragSource.Content is IRunbookActivityFactory asset))
                {
                    return;
                }

                // Feeds the point to AddToRunbook as its parameter. InvokeCommand only runs the
                // command when it can execute.
                Observable.Return(locationInWorld).InvokeCommand(asset, x => x.AddToRunbook);
            }
        }

        /// <summary>
        /// Shows the move cursor instead of the not-allowed cursor where a drop would act. That is
        /// a node whose collection accepts the dragged asset, or any element whose DataContext is a
        /// graphical runbook. Every other target resets the template to null.
        /// </summary>
        private static void ResourceTree_OnDragEnter(object sender, DragDropCancelEventArgs e)
        {
            var dragSource = e.DragSource as XamDataTreeNodeControl;
            if (dragSource == null)
            {
                return;
            }

            var dropTarget = e.DropTarget as FrameworkElement;
            if (dropTarget == null)
            {
                return;
            }

            if (dropTarget is XamDataTreeNodeControl targetNodeControl)
            {
                if (targetNodeControl.Content is IAutomationAssetCollection target
                    && dragSource.Content is AutomationAssetViewModel source
                    && source.CanCopy(target))
                {
                    e.DropNotAllowedCursorTemplate = DragDropManager.CurrentMoveCursorTemplate;
                    return;
                }
            }

            if (dropTarget.DataContext as IGraphicalRunbookViewModel != null)
            {
                e.DropNotAllowedCursorTemplate = DragDropManager.CurrentMoveCursorTemplate;
                return;
            }

            e.DropNotAllowedCursorTemplate = null;
        }

        /// <summary>
        /// The menu is rebuilt each time it opens, with the commands of the active item; an item
        /// with none opens no menu.
        /// </summary>
        private void ResourceTree_OnContextMenuOpening(object sender, OpeningEventArgs e)
        {
            // Clear removes the items from the previous opening before new ones are added. The
            // type checks below do not exclude each other, so an item that matches several types
            // gets each matching group in this order.
            var builder = new ContextMenuBuilder(sender as XamContextMenu).Clear();
            var item = this.ResourceTree.ActiveDataItem;

            if (item is RunbookAssetViewModel runbook)
            {
                builder.AddMenuItem("Open", runbook.OpenRunbook);
                builder.AddMenuItem("Open Draft", runbook.OpenRunbookDraft);
                builder.AddMenuItem("Publish", runbook.PublishRunbook);
                builder.AddMenuItem("Start", runbook.StartJob);
                builder.AddMenuItem("Test", runbook.StartTestJob);
                builder.AddMenuItem("Schedule", runbook.ScheduleRunbook);
                builder.AddMenuItem("Edit Tags", runbook.EditTags);
                builder.AddSeparator();
            }

            if (item is VariableAssetViewModel variable)
            {
                builder.AddMenuItem("Add Set Variable to Runbook", variable.AddSetVariableToRunbook);
                builder.AddSeparator();
            }

            if (item is ScheduleAssetViewModel schedule)
            {
                builder.AddMenuItem("Enable", schedule.Enable);
                builder.AddMenuItem("Disable", schedule.Disable);
                builder.AddSeparator();
            }

            if (item is AutomationAssetViewModel asset)
            {
                builder.AddMenuItem("Edit", asset.CreateOrUpdate);
                builder.AddMenuItem("Delete", asset.Delete);
                builder.AddMenuItem("Download", asset.Download);
                builder.AddMenuItem("Upload", asset.Upload);
            }

            if (item is SubscriptionViewModel subscription)
            {
                builder.AddMenuItem("Copy Subscription Id", subscription.CopySubscriptionId);
                builder.AddMenuItem("Enable", subscription.Enable);
                builder.AddMenuItem("Disable", subscription.Disable);
                builder.AddMenuItem("Update License Keys", subscription.UpdateLicenseKeys);
                builder.AddMenuItem("Collapse All", subscription.CollapseAll);
            }

            if (item is AutomationAccountViewModel account)
            {
                builder.AddMenuItem("Enable", account.Enable);
                builder.AddMenuItem("Disable", account.Disable);
                builder.AddMenuItem("Update License Keys", account.UpdateLicenseKeys);
                builder.AddMenuItem("Collapse All", account.CollapseAll);
            }

            if (item is ConnectionAssetsViewModel connections)
            {
                builder.AddMenuItem("Update License Keys", connections.UpdateLicenseKeys);
            }
        }

        private void ResourceTree_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A null ActiveNode gives null, so this `!= true` test rejects both a missing node and
            // a pointer not over the node.
            if (this.ResourceTree.ActiveNode?.IsMouseOver != true)
            {
                // Don't launch the editor if this wasn't a double-click on the node
                return;
            }

            if (this.ResourceTree.ActiveDataItem is AutomationAssetViewModel item)
            {
                item.CreateOrUpdate.Execute().Subscribe();
            }
        }

        private void ResourceTree_OnActiveNodeChanged(object sender, ActiveNodeChangedEventArgs e)
        {
            // A null new node, or node data that is not a ResourceViewModel, sets ActiveItem to
            // null.
            if (ViewModel != null)
            {
                ViewModel.ActiveItem = e.NewActiveTreeNode?.Data as ResourceViewModel;
            }
        }

        private void ResourceTree_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Reads the item last stored by ResourceTree_OnActiveNodeChanged, not the node under
            // the pointer.
            if (!(this.ViewModel?.ActiveItem is RunbookAssetViewModel runbook))
            {
                return;
            }

            runbook.ShowTaskScreen();
        }

        private void ResourceTree_OnNodeDragEnd(object sender, DragDropEventArgs e)
        {
            var element = DragDropManager.GetDragSource(e.DragSource);
            if (element == null)
            {
                return;
            }

            // Removes the handlers added at drag start. Without this, each drag would add another
            // subscription, and the handlers would run repeatedly.
            element.DragEnter -= ResourceTree_OnDragEnter;
            element.DragLeave -= ResourceTree_OnDragLeave;
            element.Drop -= ResourceTree_OnDragDrop;
        }

        private void ResourceTree_OnNodeDraggingStart(object sender, DragDropStartEventArgs e)
        {
            var element = DragDropManager.GetDragSource(e.DragSource);
            element.DragEnter += ResourceTree_OnDragEnter;
            element.DragLeave += ResourceTree_OnDragLeave;
            element.Drop += ResourceTree_OnDragDrop;
        }
    }
}
