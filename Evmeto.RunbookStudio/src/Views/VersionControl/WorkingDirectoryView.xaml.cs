/*
 * Code-behind for the working-directory tree. It keeps the view model's Children, ActiveItem and
 * IsEditing in step with the tree's nodes, and routes the Delete key and the copy, cut and paste
 * routed commands to the matching view-model commands. The view model's ActiveItem is the item
 * each handler acts on. Editing is a round trip: the view model sets IsEditing to true, the tree
 * enters edit mode, and exiting edit mode sets it back to false.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Infragistics.Controls.Menus;
using Evmeto.RunbookStudio.Common.Extensions;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Interaction logic for WorkingDirectoryView.xaml
    /// </summary>
    public partial class WorkingDirectoryView
    {
        public WorkingDirectoryView()
        {
            InitializeComponent();
            this.WhenActivated(cleanUp =>
            {
                // Skip(1) drops the value emitted on subscription, so only a later change of
                // IsEditing starts editing on whichever node the tree has active.
                this.WhenAnyValue(x => x.ViewModel.IsEditing)
                    .Skip(1)
                    .WhereTrue()
                    .Subscribe(x =>
                    {
                        var node = WorkingTree.ActiveNode;
                        WorkingTree.EnterEditMode(node);
                    })
                    .DisposeWith(cleanUp);

                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.Children, v => v.WorkingTree.ItemsSource)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.ActiveItem, v => v.WorkingTree.ActiveDataItem)
                    .DisposeWith(cleanUp);
            });
        }

        private void WorkingTree_OnNodeExitedEditMode(object sender, NodeEventArgs e)
        {
            // Resetting to false lets a later set to true produce a new change notification, so
            // the edit-mode subscription fires again.
            ViewModel.IsEditing = false;
            WorkingTree.ActiveNode = e.Node;
        }

        private void WorkingTree_OnKeyUp(object sender, KeyEventArgs e)
        {
            // While a node is being edited, Delete belongs to the text editor and is not treated
            // as deleting the item.
            if (e.Key == Key.Delete && !ViewModel.IsEditing)
            {
                var vm = ViewModel.ActiveItem;
                // ReactiveCommand observables are cold, so Subscribe is what runs Delete; with no
                // active item nothing happens, but the key is still marked handled.
                vm?.Delete.Execute().Subscribe();
                e.Handled = true;
            }
        }

        private void OnCopyExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ViewModel.Copy.Execute(Unit.Default).Subscribe().Dispose();
        }

        private void OnCopyCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ViewModel.ActiveItem != null;
        }

        private async void OnPasteCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Uses the first value that Paste.CanExecute yields, taken as the command's current
            // availability.
            e.CanExecute = await ViewModel.Paste.CanExecute.FirstAsync();
        }

        private void OnPasteExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ViewModel.Paste.Execute().Subscribe().Dispose();
        }

        private void OnCutExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ViewModel.Cut.Execute().Subscribe().Dispose();
        }

        private void OnCutCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ViewModel.ActiveItem != null;
        }
 
        private void WorkingTree_OnActiveNodeChanged(object sender, ActiveNodeChangedEventArgs e)
        {
           var activeNode = e.NewActiveTreeNode;
            if(activeNode != null)
                activeNode.IsSelected = true;
            // The node's Data becomes ActiveItem only if it is an IFileSystemInfoViewModel; a
            // missing node or other data leaves ActiveItem null, which disables copy and cut.
            ViewModel.ActiveItem = activeNode?.Data as ViewModels.VersionControl.IFileSystemInfoViewModel;
        }


    }
}
