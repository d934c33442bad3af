/*
 * A WPF view for one directory entry in the version-control tree. On activation it copies the view
 * model into DataContext, shows the entry's name and wires the context-menu items to the view
 * model's commands, all disposed on deactivation. When the entry is dropped onto another directory
 * view or a working-directory view, it builds a destination path under that target and copies the
 * directory if Ctrl is held, or moves it otherwise.
 */
using Evmeto.RunbookStudio.VersionControl;
using Evmeto.RunbookStudio.Common.Extensions;
using System.IO;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Input;
using Infragistics.DragDrop;
using ReactiveUI;
using Point = System.Windows.Point;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Interaction logic for DirectoryInfoView.xaml
    /// </summary>
    public partial class DirectoryInfoView : ReactiveUserControl<DirectoryInfoViewModel>
    {
        public DirectoryInfoView()
        {
            InitializeComponent();

            this.WhenActivated(cleanup =>
            {
                // Keeps DataContext equal to ViewModel, so anything bound through DataContext
                // resolves against the same object the code bindings use.
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanup);

                this.OneWayBind(ViewModel, vm => vm.Name, v => v.NameText.Text)
                    .DisposeWith(cleanup);

                this.BindCommand(ViewModel, vm => vm.AddRunbook, v => v.AddRunbookMenuItem)
                    .DisposeWith(cleanup);

                this.BindCommand(ViewModel, vm => vm.AddFolder, v => v.AddFolderMenuItem)
                    .DisposeWith(cleanup);

                this.BindCommand(ViewModel, vm => vm.Rename, v => v.RenameMenuItem)
                    .DisposeWith(cleanup);

                this.BindCommand(ViewModel, vm => vm.Delete, v => v.DeleteMenuItem)
                    .DisposeWith(cleanup);

                this.BindCommand(ViewModel, vm => vm.CopyPathToClipboard, v => v.CopyPathToClipboardMenuItem)
                    .DisposeWith(cleanup);

                this.BindCommand(ViewModel, vm => vm.ShowInFolder, v => v.ShowInFolderMenuItem)
                    .DisposeWith(cleanup);
            });
        }

        /// <summary>
        /// Does nothing for unsupported targets or for a drop that would leave the directory where
        /// it already is.
        /// </summary>
        private void DragSource_OnDrop(object sender, DropEventArgs e)
        {
            if (!TryGetDestination(e.DropTarget, out var result))
            {
                return;
            }

            // The comparison ignores case. Dropping C:\Repo\Docs onto the C:\Repo folder view
            // yields C:\Repo\Docs, which is its own path, so the drop is ignored.
            if (result.EqualsIgnoreCase(ViewModel.FullPath))
            {
                return;
            }

            // Keyboard state is read at the moment of the drop. Either Ctrl key selects copy.
            if (Keyboard.IsKeyDown(Key.LeftCtrl)
                || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                ViewModel.Copy(result);
            }
            else
            {
                ViewModel.Move(result);
            }
        }

        /// <summary>
        /// The destination keeps this entry's own file name under the target's full path. Any other
        /// target type gives false and an empty result.
        /// </summary>
        private bool TryGetDestination(UIElement dropTarget, out string result)
        {
            if (dropTarget is DirectoryInfoView dir)
            {
                result = Path.Combine(dir.ViewModel.FullPath, ViewModel.FileName);
            }
            else if (dropTarget is WorkingDirectoryView wd)
            {
                result = Path.Combine(wd.ViewModel.FullPath, ViewModel.FileName);
            }
            else
            {
                result = string.Empty;
                return false;
            }

            return true;
        }
    }
}
