/*
 * Shows an activity's code in an editor under a label with a hint, and fills the editor's context
 * menu from the view model on demand. Label, hint and code flow one way from the view model, so
 * edits in the editor are not written back through these bindings.
 */
using Infragistics.Controls.Menus;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    /// <summary>
    /// Interaction logic for CodeActivityCodeView.xaml
    /// </summary>
    public partial class CodeActivityCodeView : ReactiveUserControl<CodeActivityCodeViewModel>
    {
        public CodeActivityCodeView()
        {
            InitializeComponent();

            DataContextChanged += (s, e) => ViewModel = e.NewValue as CodeActivityCodeViewModel;

            this.WhenActivated(d =>
            {
                d(this.OneWayBind(ViewModel, vm => vm.Label, v => v.Label.Label));
                d(this.OneWayBind(ViewModel, vm => vm.Hint, v => v.Label.HelpText));

                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.OneWayBind(ViewModel, vm => vm.Code, v => v.CodeEditor.Document));
            });
        }

        private void XamContextMenu_OnOpening(object sender, OpeningEventArgs e)
        {
            // The menu is filled only when it opens with no items; later openings reuse those
            // items unless they have been cleared.
            if (sender is XamContextMenu contextMenu && !contextMenu.HasItems)
            {
                ViewModel.UpdateContextMenu(contextMenu);
            }
        }
    }
}
