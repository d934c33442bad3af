/*
 * Shows one changed file in a version-control list. It displays the relative path, a status label
 * whose text, color and tooltip all come from the view model's Status, and a check box two-way
 * bound to IsSelected. A context menu's items run the view model's file commands. All bindings are
 * created inside WhenActivated and released together through cleanUp when the view deactivates.
 */
namespace Evmeto.RunbookStudio.Views.VersionControl
{
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Windows;

    using ReactiveUI;

    using Evmeto.RunbookStudio.Common.Extensions;
    using Evmeto.RunbookStudio.Converters;
    using Evmeto.RunbookStudio.ViewModels.VersionControl;

    /// <summary>
    /// Interaction logic for FileChangeView.xaml
    /// </summary>
    public partial class FileChangeView : ReactiveUserControl<FileChangeViewModel>
    {
        /// <summary>
        /// Static, so one converter instance serves every FileChangeView and both the status text
        /// and foreground bindings.
        /// </summary>
        private static readonly GitFileStatusConverter FileStatusConverter = new GitFileStatusConverter();

        /// <summary>
        /// Initializes a new instance of the <see cref="FileChangeView"/> class.
        /// </summary>
        public FileChangeView()
        {
            InitializeComponent();

            // A context menu sits outside the control's visual tree and does not inherit its name
            // scope; sharing this control's scope lets names used inside the menu resolve against
            // the control.
            NameScope.SetNameScope(FileStatusContextMenu, NameScope.GetNameScope(this));

            this.WhenActivated(cleanUp =>
            {
                this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.RelativePath, v => v.FileNameText.Text)
                    .DisposeWith(cleanUp);
                this.OneWayBind(ViewModel, vm => vm.Status, v => v.FileStatusText.Text, FileStatusConverter)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.Status, v => v.FileStatusText.Foreground, FileStatusConverter)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.Status, v => v.FileStatusText.ToolTip,
                    x => (object)x.GetDescription())
                    .DisposeWith(cleanUp);

                this.BindCommand(ViewModel, vm => vm.ShowInFolder, v => v.ShowInFolderMenuItem)
                    .DisposeWith(cleanUp);
                this.BindCommand(ViewModel, vm => vm.DiscardChanges, v => v.DiscardChangesMenuItem)
                    .DisposeWith(cleanUp);

                // Hides Discard Changes entirely, rather than only disabling it, whenever the
                // command cannot execute; WhenAnyObservable re-subscribes if ViewModel is
                // replaced.
                this.WhenAnyObservable(x => x.ViewModel.DiscardChanges.CanExecute)
                    .Select(x=> x ? Visibility.Visible : Visibility.Collapsed)
                    .BindTo(this, x => x.DiscardChangesMenuItem.Visibility)
                    .DisposeWith(cleanUp);

                this.BindCommand(ViewModel, vm => vm.CopyPathToClipboard, v => v.CopyPathToClipbardhMenuItem)
                    .DisposeWith(cleanUp);

                this.BindCommand(ViewModel, vm => vm.Open, v => v.OpenMenuItem)
                    .DisposeWith(cleanUp);

                this.BindCommand(ViewModel, vm => vm.Delete, v => v.DeleteMenuItem)
                    .DisposeWith(cleanUp);

                this.Bind(ViewModel, vm => vm.IsSelected, v => v.StagedCheckBox.IsChecked)
                    .DisposeWith(cleanUp);
            });
        }
    }
}
