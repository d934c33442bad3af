/*
 * Displays one merge conflict entry with its path, a colored status label and a hint tooltip. The
 * view model gets to adjust the XamContextMenu each time the menu opens. Bindings live for one
 * activation and are disposed through cleanUp.
 */
namespace Evmeto.RunbookStudio.Views.VersionControl
{
    using System.Reactive.Disposables;
    using System.Windows.Controls;

    using Infragistics.Controls.Menus;

    using ReactiveUI;

    using Evmeto.RunbookStudio.Converters;
    using Evmeto.RunbookStudio.ViewModels.VersionControl;

    /// <summary>
    /// Interaction logic for MergeConflictView.xaml
    /// </summary>
    public partial class MergeConflictView : ReactiveUserControl<MergeConflictViewModel>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MergeConflictView"/> class.
        /// </summary>
        public MergeConflictView()
        {
            InitializeComponent();

            this.WhenActivated(cleanUp =>
            {
                this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(cleanUp);

                // Text and foreground each get their own new converter instance, created again on
                // every activation.
                this.OneWayBind(ViewModel, vm => vm.FileStatus, v => v.FileStatusText.Text,
                    new GitFileStatusConverter())
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.FileStatus, v => v.FileStatusText.Foreground,
                    new GitFileStatusConverter())
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.Hint, v => v.ToolTip)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.RelativePath, v => v.PathText.Text)
                    .DisposeWith(cleanUp);
            });
        }

        /// <summary>
        /// Passes the opening menu to RefreshContextMenu so the view model can update it right
        /// before it is shown; senders that are not a XamContextMenu are ignored.
        /// </summary>
        private void ContextMenu_OnOpening(object sender, OpeningEventArgs e)
        {
            if (sender is XamContextMenu contextMenu)
            {
                ViewModel.RefreshContextMenu(contextMenu);
            }
        }
    }
}
