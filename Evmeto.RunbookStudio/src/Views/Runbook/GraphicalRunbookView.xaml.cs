/*
 * Connects a runbook diagram control to a GraphicalRunbookViewModel through ReactiveUI bindings,
 * and lets the view model reach this view as its View. When the view is activated it binds the
 * title, activities, links, drag mode, commands, validation counts and zoom level, and every
 * subscription is disposed on deactivation. Diagram events for connecting, moving, adding,
 * removing and the built-in diagram commands are intercepted and mostly cancelled, so that edits
 * go through view-model commands instead of the diagram's own editing. Canvas loading either fits
 * the whole diagram once or restores a position the view model saved.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using FluentValidation;
using FluentValidation.Results;
using Infragistics.Windows.Controls.Events;
using Infragistics.Controls.Charts;
using Infragistics.Controls.Menus;
using Evmeto.RunbookStudio.Extensions;
using Infragistics.Collections;
using Evmeto.IntegrationModule.Common.Extensions;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    public partial class GraphicalRunbookView : GraphicalRunbookViewBase, IGraphicalRunbookView
    {
        public GraphicalRunbookView()
        {
            InitializeComponent();

            // The `as` cast gives null for any other kind of DataContext, and WhereNotNull below
            // then drops that value.
            DataContextChanged += (s, e) => ViewModel = e.NewValue as GraphicalRunbookViewModel;
            this.WhenActivated(cleanUp =>
            {
                // Each non-null view model gets a reference back to this view, which exposes
                // GetDropPosition, GetSize, WindowRect and ScaleToFit.
                this.WhenAnyValue(x => x.ViewModel)           
                   .WhereNotNull()
                   .Subscribe(viewModel => viewModel.View = this)
                   .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.RunbookName, v => v.TitleTextBlock.Text)
                    .DisposeWith(cleanUp);

                // The diagram wraps these activities and links in its own item objects, which is
                // why GetSize and the event handlers read Content to get back to view models.
                this.OneWayBind(ViewModel, vm => vm.Activities, v => v.Diagram.ItemsSource)
                    .DisposeWith(cleanUp);
                this.OneWayBind(ViewModel, vm => vm.Links, v => v.Diagram.ConnectionsSource)
                    .DisposeWith(cleanUp);
                // The diagram's selection is a plain collection, so each change hands the selected
                // items' contents to the view model.
                Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                        h => Diagram.SelectedItems.CollectionChanged += h, h => Diagram.SelectedItems.CollectionChanged -= h)
                    .Subscribe(_ => ViewModel?.SelectElements(Diagram.SelectedItems.Select(x => x.Content).OfType<IRunbookElementViewModel>().ToArray()))
                    .DisposeWith(cleanUp);
                // IsPanning true makes a plain drag scroll the canvas, and false makes it draw a
                // selection.
                this.OneWayBind(ViewModel, vm => vm.IsPanning, v => v.Diagram.DefaultDragInteraction, x => x ? DiagramDragInteraction.Scroll : DiagramDragInteraction.Select)
                    .DisposeWith(cleanUp);
                this.BindCommand(ViewModel, vm => vm.EnableSelectMode, v => v.SelectButton)
                    .DisposeWith(cleanUp);
                this.BindCommand(ViewModel, vm => vm.EnablePanMode, v => v.PanButton)
                    .DisposeWith(cleanUp);
                this.BindCommand(ViewModel, vm => vm.Enable, v => v.EnableMenuItem)
                    .DisposeWith(cleanUp);
                this.BindCommand(ViewModel, vm => vm.Disable, v => v.DisableMenuItem)
                    .DisposeWith(cleanUp);

                // The screenshot items render the diagram itself.
                this.BindCommand(ViewModel, vm => vm.ScreenShotToClipboard, v => v.ScreenShotToClipboardMenuItem, Observable.Return(Diagram))
                    .DisposeWith(cleanUp);
                this.BindCommand(ViewModel, vm => vm.ScreenShotToFile, v => v.ScreenShotToFileMenuItem, Observable.Return(Diagram))
                    .DisposeWith(cleanUp);
              
                // Validation results may arrive from another thread, and the handler sets
                // visibility and text on UI elements, so it is moved to the main thread.
                this.WhenAnyValue(x => x.ViewModel.ValidationResult)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(OnValidationStatusChanged)
                    .DisposeWith(cleanUp);

                // On first load size to fit _after_ the layout has completed.
                Canvas.Events().Loaded
                      .Throttle(TimeSpan.FromMilliseconds(100), RxApp.MainThreadScheduler)
                      .Subscribe(_ => OnCanvasLoaded())
                      .DisposeWith(cleanUp);

                // This is a two-way binding, so zoom changes made by ScaleToFit or by the user
                // flow back into the view model.
                this.Bind(ViewModel, vm => vm.ZoomLevel, v => v.Diagram.ZoomLevel).DisposeWith(cleanUp);
            });

            // The context menu does not share the view's name scope by itself, so it is given that
            // scope. Element names registered in the view can then be resolved from inside the
            // menu.
            NameScope.SetNameScope(RunbookContextMenu, NameScope.GetNameScope(this));
        }

        // On first load size to fit _after_ the layout has completed.
        private void OnCanvasLoaded()
        {
            // Without a view model there is no loaded flag and no saved rectangle, so nothing is
            // done.
            if (ViewModel == null) { return; }

            // IsCanvasLoaded is kept on the view model, so on any later load the saved position is
            // restored instead of fitting again.
            if (ViewModel.IsCanvasLoaded)
            {
                // An empty saved rectangle means there is no position to restore, so the current
                // view is left alone.
                if (ViewModel.WindowRect.IsEmpty) { return; }
                var position = new Point(ViewModel.WindowRect.X, ViewModel.WindowRect.Y);
                // Only the position comes from the saved rectangle; the size stays the diagram's
                // current one. For example, saved (200,150) with a current size of 1000x700 gives
                // (200,150,1000x700).
                var finalRect = new Rect(position, Diagram.WindowRect.Size);
                Diagram.WindowRect = finalRect;
            }
            else
            {
                // The flag is set before fitting, so only the first load scales the diagram to
                // fit.
                ViewModel.IsCanvasLoaded = true;
                ScaleToFit();
            }
        }

        /// <summary>
        /// Returns a world-space point for placing a dropped item. It uses the mouse when the mouse
        /// lies below and to the right of the diagram's origin, and a random viewport point
        /// otherwise.
        /// </summary>
        public Point GetDropPosition()
        {
            var finalPoint = Mouse.GetPosition(Diagram);
            if (0 < finalPoint.X && 0 < finalPoint.Y)
            {
                var rect = Diagram.ViewportRect;
                // Only the X coordinate is clamped. With a viewport 1200 wide and the mouse at
                // x=1250, X becomes 900; Y is never changed.
                if (rect.Width < finalPoint.X)
                {
                    finalPoint = new Point(rect.Width - 300, finalPoint.Y);
                }
                return Diagram.ViewportToWorld(finalPoint);
            }

            var viewport = Diagram.ViewportRect;

            var random = new Random();
            // The random point stays at least 100 from the left and top edges and below width-100
            // and height-100, because Next's upper bound is exclusive. For an 800x600 viewport, x
            // lies in [100,700) and y in [100,500).
            var x = random.Next(100, (int)viewport.Width - 100);
            var y = random.Next(100, (int)viewport.Height - 100);
            finalPoint = new Point(x, y);
            return Diagram.ViewportToWorld(finalPoint);
        }

        /// <summary>
        /// Gives the rendered size of the diagram node whose Content equals the activity. If no
        /// node matches, it returns Size.Empty.
        /// </summary>
        public Size GetSize(IActivityViewModel activity)
        {
            var node = Diagram.Items
                          .OfType<DiagramNode>()
                          .FirstOrDefault(x => x.Content.Equals(activity));
            // outside of this class, the given activity is a DiagramItem before it's supplied into the
            // diagram.  It then creates new objects for this diagram. As a result we have to search
            // for the corresponding diagram node.

            if (node != null)
                return new Size(node.ActualWidth, node.ActualHeight);
            return Size.Empty;
        }

        /// <summary>
        /// Gives Rect.Empty when there is no diagram.
        /// </summary>
        public Rect WindowRect => Diagram?.WindowRect ?? Rect.Empty;

        private void CanExecuteCopy(object sender, CanExecuteRoutedEventArgs e)
        {
            // Copy is enabled only when at least one element is selected; a null view model or a
            // null selection counts as zero.
            e.CanExecute = 0 < (ViewModel?.SelectedElements?.Length ?? 0);
        }

        private void CanExecuteCut(object sender, CanExecuteRoutedEventArgs e)
        {
            // Cut uses the same rule as copy: at least one selected element.
            e.CanExecute = 0 < (ViewModel?.SelectedElements?.Length ?? 0);
        }

        private void CanExecuteDelete(object sender, CanExecuteRoutedEventArgs e)
        {
            // Delete uses the same rule as copy: at least one selected element.
            e.CanExecute = 0 < (ViewModel?.SelectedElements?.Length ?? 0);
        }

        private void CanExecutePaste(object sender, CanExecuteRoutedEventArgs e)
        {
            // Paste follows the view model's IsPasteAllowed and is disabled when there is no view
            // model.
            e.CanExecute = ViewModel?.IsPasteAllowed ?? false;
        }

        private void DiagramItemPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A right-click replaces the selection with just the clicked item, and each collection
            // change reaches SelectElements through the subscription set up in the constructor.
            Diagram.SelectedItems.Clear();
            if (sender is DiagramItem diagramItem)
            {
                diagramItem.IsSelected = true;
            }
        }

        private void OnCanvasLeftMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A left click on empty canvas clears the selection, then shows the task screen.
            ViewModel?.ClearSelection();
            ViewModel?.ShowTaskScreen();
        }

        private void OnContextMenuOpening(object sender, OpeningEventArgs e)
        {
            if (sender is XamContextMenu contextMenu)
            {
                // The view model gets the menu instance so it can change its entries before the
                // menu opens.
                ViewModel?.UpdateContextMenu(contextMenu);
            }
        }

        /// <summary>
        /// New connections are allowed, and so is dragging the end handle of an existing activity
        /// link. Dragging any other handle of an existing link is cancelled, while a null
        /// connection is passed through untouched.
        /// </summary>
        private void OnDiagramConnectionConnecting(object sender, DiagramConnectionConnectingEventArgs e)
        {
            var connection = e.Connection;
            if (connection == null) { return; }
            if (!(connection.Content is IActivityLinkViewModel)) { return; }
            if (e.ConnectionHandleType == DiagramConnectionHandleType.EndNode) { return; }

            e.Cancel = true;
        }

        private void OnDiagramConnectionConnected(object sender, DiagramConnectionConnectedEventArgs e)
        {
            var connection = e.Connection;
            if (ViewModel == null || connection == null) { return; }

            // This branch handles an existing link being re-attached. A link left unattached is
            // removed, and a re-attached link is kept and selected only if IsValidLink accepts its
            // new endpoints.
            if (connection.Content is IActivityLinkViewModel activityLink)
            {
                // we are moving the link - update the view so it retains the same location.
                if (!(e.NewNode?.Content is IActivityViewModel newActivity))
                {
                    // the link wasn't reconnected to a node - revert back to the original node.
                    ViewModel.Remove(activityLink);
                    return;
                }

                // The start handle changes the parent side of the link, and any other handle
                // changes the child side, using the node's id and the connection point it was
                // dropped on.
                if (e.ConnectionHandleType == DiagramConnectionHandleType.StartNode)
                {
                    activityLink.ParentActivityId = newActivity.Id;
                    activityLink.ParentActivityPoint = e.NewNodeConnectionPointName;
                }
                else
                {
                    activityLink.ChildActivityId = newActivity.Id;
                    activityLink.ChildActivityPoint = e.NewNodeConnectionPointName;
                }

                if (ViewModel.IsValidLink(activityLink))
                {
                    ViewModel.SelectElements(new[] { activityLink });
                }
                else
                {
                    ViewModel.Remove(activityLink);
                    ViewModel.ClearSelection();
                }
                return;             
            }

            // This branch handles a connection freshly drawn onto an activity. If the start node's
            // content is not an activity, the source passed on is null.
            if (e.NewNode?.Content is IActivityViewModel otherActivity)
            {
                var activity = connection.StartNode?.Content as IActivityViewModel;

                // During normal connection onto an existing activity - create a new link
                var endNodeConnectionPointName = ResolveChildConnectionPointName(connection);
                // The drawn connection is not kept as the link; the view model builds the link
                // from the two activities and their point names.
                ViewModel.CreateActivityLink(activity, otherActivity, connection.StartNodeConnectionPointName, endNodeConnectionPointName);
            }

            // don't want them permanently on the view - hide and they will be removed later by the vm
            connection.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Fills in a blank end point name with the point opposite the start: Left↔Right,
        /// Top↔Bottom. For example, a start of "Top" with a blank end gives "Bottom". An unknown
        /// start name gives null.
        /// </summary>
        private static string ResolveChildConnectionPointName(DiagramConnection connection)
        {
            if (connection.EndNodeConnectionPointName.IsNotNullOrEmpty())
                return connection.EndNodeConnectionPointName;
            // if blank because of drag direction...

            switch (connection.StartNodeConnectionPointName)
            {
                case "Left":
                    return "Right";
                case "Top":
                    return "Bottom";
                case "Right":
                    return "Left";
                case "Bottom":
                    return "Top";
                default:
                    return null;
            }
        }
        /// <summary>
        /// Every move is cancelled, whatever kind of connection is being moved.
        /// </summary>
        private void OnDiagramConnectionMoving(object sender, DiagramConnectionMovingEventArgs e)
        {
            // All existing link modification should be through the config screen
            e.Cancel = true;
        }

        private void OnDiagramItemAded(object sender, DiagramItemAddingEventArgs e)
        {
            // Nodes added through the diagram itself are refused, while connections and other
            // items may still be added.
            e.Cancel = e.Item is DiagramNode;
        }

        private void OnDiagramItemRemoving(object sender, DiagramItemRemovingEventArgs e)
        {
            // Elements go through their own Remove command, which is started by subscribing. Items
            // that are not runbook elements are removed by the diagram as usual.
            if (e.Item.Content is IRunbookElementViewModel element)
            {
                // let the activity handle the removal
                element.Remove.Execute().Subscribe();

                // don't assume the vm actually removes it (prompts etc.)
                // but DO need this to keep the diagram in sync
                e.Cancel = true;
            }
        }

        private void OnExecuteCopy(object sender, ExecutedRoutedEventArgs e)
        {
            // Subscribe starts the command, and the subscription is disposed immediately
            // afterwards, so no handle on the result is kept.
            ViewModel?.Copy.Execute().Subscribe().Dispose();
        }

        private void OnExecuteCut(object sender, ExecutedRoutedEventArgs e)
        {
            ViewModel?.Cut.Execute().Subscribe().Dispose();
        }

        private void OnExecuteDelete(object sender, ExecutedRoutedEventArgs e)
        {
            ViewModel?.Delete.Execute().Subscribe().Dispose();
        }

        /// <summary>
        /// The diagram's built-in commands are matched by name, sent to the view-model command with
        /// the same role, and then cancelled so the diagram does not also act. Command names not
        /// listed run as normal, and InvokeCommand only executes when the command can execute.
        /// </summary>
        private void OnExecuteDiagramCommand(object sender, DiagramCommandExecutingEventArgs e)
        {
            switch (e.Command.Name)
            {
                case "Copy":
                    Observable.Return(Unit.Default).InvokeCommand(ViewModel.Copy);
                    e.Cancel = true;
                    break;
                case "Cut":
                    Observable.Return(Unit.Default).InvokeCommand(ViewModel.Cut);
                    e.Cancel = true;
                    break;
                case "Delete":
                    Observable.Return(Unit.Default).InvokeCommand(ViewModel.Delete);
                    e.Cancel = true;
                    break;
                case "Paste":
                    Observable.Return(Unit.Default).InvokeCommand(ViewModel.Paste);
                    e.Cancel = true;
                    break;
                case "SelectAll":
                    Observable.Return(Unit.Default).InvokeCommand(ViewModel.SelectAll);
                    e.Cancel = true;
                    break;
            }
        }

        private void OnExecutePaste(object sender, ExecutedRoutedEventArgs e)
        {
            ViewModel?.Paste.Execute().Subscribe();
        }

        private void OnScaleToFit(object sender, RoutedEventArgs e)
        {
            ScaleToFit();
        }

        public void ScaleToFit()
        {
            // Fitting only happens when the diagram has items. After fitting, the zoom is lowered
            // by 0.1 to leave a margin; for example, a fitted level of 1.0 becomes 0.9.
            if (Diagram.Items.Any())
            {
                Diagram.ScaleToFit();
                Diagram.ZoomLevel -= .1;
            }
        }

        private void OnValidationStatusChanged(ValidationResult validationResult)
        {
            // Only failures with Error severity are counted here. Warnings are counted separately
            // below, and failures of any other severity are not shown.
            var errors = validationResult.Errors.Count(error => error.Severity == Severity.Error);
            // Zero errors hides the panel. One error shows the singular text, and more show the
            // count, for example "3 Errors".
            switch (errors)
            {
                case 0:
                    Errors.Visibility = Visibility.Collapsed;
                    ErrorCount.Text = "0 Errors";
                    break;
                case 1:
                    Errors.Visibility = Visibility.Visible;
                    ErrorCount.Text = "1 Error";
                    break;
                default:
                    Errors.Visibility = Visibility.Visible;
                    ErrorCount.Text = string.Format("{0} Errors", errors);
                    break;
            }
            var warnings = validationResult.Errors.Count(error => error.Severity == Severity.Warning);
            // Warnings follow the same rules as errors: hidden at zero, singular at one, otherwise
            // the count.
            switch (warnings)
            {
                case 0:
                    Warnings.Visibility = Visibility.Collapsed;
                    WarningCount.Text = "0 Warnings";
                    break;
                case 1:
                    Warnings.Visibility = Visibility.Visible;
                    WarningCount.Text = "1 Warning";
                    break;
                default:
                    Warnings.Visibility = Visibility.Visible;
                    WarningCount.Text = string.Format("{0} Warnings", warnings);
                    break;
            }
        }

        private void ActivityMoved(object sender, DiagramNodeMovedEventArgs e)
        {
            // force the connection to be redrawn, if they exist.
            if (!(e.Node.Content is IActivityViewModel)) { return; }

            // Each direction test is applied on its own, so a connection that matches more than
            // one test gets each matching adjustment in the order right, left, up, down.
            foreach (var connection in Diagram.GetConnections(e.Node))
            {
                if (connection.IsPointingRight()) { connection.AdjustPointingRight(); }
                if (connection.IsPointingLeft()) { connection.AdjustPointingLeft(); }
                if (connection.IsPointingUp()) { connection.AdjustPointingUp(); }
                if (connection.IsPointingDown()) { connection.AdjustPointingDown(); }
            }
        }
    }
}
