/*
 * A WPF view for one file in the version-control tree. On activation it mirrors the view model
 * into DataContext, shows an image derived from the file path and the file's name, and wires the
 * context-menu commands. Pressing Delete runs the same Delete command as the menu item. Dropping
 * the file onto a directory view or a working-directory view copies it when Ctrl is held and moves
 * it otherwise, after skipping drops that would target the file's current path.
 */
using Evmeto.RunbookStudio.Converters;
using System;
using System.IO;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Input;
using Infragistics.DragDrop;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Interaction logic for FileInfoView.xaml
    /// </summary>
    public partial class FileInfoView : ReactiveUserControl<FileInfoViewModel>
    {
        public FileInfoView()
        {
            InitializeComponent();

            this.WhenActivated(cleanUp =>
            {
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanUp);

                // FilePathToImageConverter turns the full path into the image source, so the icon
                // follows any change to FullPath.
                this.OneWayBind(ViewModel, vm => vm.FullPath, v => v.Image.Source, null, new FilePathToImageConverter())
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.Name, v => v.NameText.Text)
                    .DisposeWith(cleanUp);

                this.BindCommand(ViewModel, vm => vm.Open, v => v.OpenMenuItem)
                    .DisposeWith(cleanUp);

                this.BindCommand(ViewModel, vm => vm.Rename, v => v.RenameMenuItem)
                    .DisposeWith(cleanUp);

                this.BindCommand(ViewModel, vm => vm.Delete, v => v.DeleteMenuItem)
                    .DisposeWith(cleanUp);

                this.BindCommand(ViewModel, vm => vm.CopyPathToClipboard, v => v.CopyPathToClipboardMenuItem)
                    .DisposeWith(cleanUp);

                this.BindCommand(ViewModel, vm => vm.ShowInFolder, v => v.ShowInFolderMenuItem)
                    .DisposeWith(cleanUp);
            });
        }

        /// <summary>
        /// Execute returns an observable that does nothing until it is subscribed, so Subscribe is
        /// what starts the Delete command here.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                ViewModel.Delete.Execute().Subscribe().Dispose();
            }
        }

        private void DragSource_OnDrop(object sender, DropEventArgs e)
        {
            if (!TryGetDestination(e.DropTarget, out var result))
            {
                return;
            }

            // Same case-insensitive self-drop check as in the directory view, written with
            // string.Equals directly.
            if (result.Equals(ViewModel.FullPath, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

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
        /// For example, report.ps1 dropped on a folder view whose full path is C:\Repo\Scripts
        /// gives C:\Repo\Scripts\report.ps1. Targets of other types return false and an empty
        /// string.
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
