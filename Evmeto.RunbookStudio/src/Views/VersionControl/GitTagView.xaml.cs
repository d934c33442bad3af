/*
 * Shows one git tag by name and lets the view model rebuild the tag's context menu each time the
 * menu opens.
 */
using Infragistics.Controls.Menus;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;
using System.Reactive.Disposables;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Interaction logic for GitTagView.xaml
    /// </summary>
    public partial class GitTagView : ReactiveUserControl<GitTagViewModel>
    {
        public GitTagView()
        {
            InitializeComponent();

            this.WhenActivated((CompositeDisposable cleanup) =>
            {
                // Makes ViewModel the DataContext for XAML bindings.
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanup);

                this.OneWayBind(ViewModel, vm => vm.Name, v => v.NameText.Text)
                    .DisposeWith(cleanup);
            });
        }

        /// <summary>
        /// Runs when the context menu opens. Only a XamContextMenu sender is passed to RefreshMenu,
        /// so the items reflect the current state; any other sender does nothing.
        /// </summary>
        private void ContextMenu_OnOpening(object sender, OpeningEventArgs e)
        {
            if (sender is XamContextMenu menu)
            {
                ViewModel.RefreshMenu(menu);
            }
        }
    }
}
