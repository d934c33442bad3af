/*
 * Code-behind for a dialog that gathers a new runbook's type, file name, description and comment
 * option. On activation it binds the view model to the controls, mostly two-way, and registers
 * each binding with the activation's disposable so all of them are removed together when the
 * window deactivates. The checkbox wording depends on the selected type, and the view model's save
 * command and dialog result decide when the window closes.
 */
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Extensions;
using Evmeto.RunbookStudio.Resources;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    public partial class AddRunbookView : ReactiveWindow<AddRunbookViewModel>
    {
        public AddRunbookView()
        {
            InitializeComponent();

            this.WhenActivated((CompositeDisposable cleanUp) =>
            {
                this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.SaveAndCloseButton).DisposeWith(cleanUp);
                this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(cleanUp);
                this.OneWayBind(ViewModel, vm => vm.RunbookTypes, v => v.RunbookTypeListBox.ItemsSource).DisposeWith(cleanUp);
                // The checkbox label is computed from RunbookType on each change: graphical types
                // ask about a README activity and the rest ask about a header comment, so one
                // checkbox serves both kinds of runbook.
                this.OneWayBind(ViewModel, vm => vm.RunbookType, v => v.IncludeCommentCheckbox.Content, x => x.IsGraphical() ? "Include README activity?" : "Include header comment?").DisposeWith(cleanUp);
                // This two-way binding is what feeds RunbookType. Picking an entry in the list
                // updates the view model and, through the binding above, relabels the checkbox.
                this.Bind(ViewModel, vm => vm.RunbookType, v => v.RunbookTypeListBox.SelectedValue).DisposeWith(cleanUp);
                this.Bind(ViewModel, vm => vm.FileName, v => v.FileNameTextBox.Text).DisposeWith(cleanUp);
                this.Bind(ViewModel, vm => vm.Description, v => v.DescriptionTextBox.Text).DisposeWith(cleanUp);
                // DialogResult is bound two-way, so the view model can set it. When the window is
                // shown with ShowDialog, assigning it closes the window and gives the result to
                // the caller.
                this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult).DisposeWith(cleanUp);
                this.Bind(ViewModel, vm => vm.IncludeComment, v => v.IncludeCommentCheckbox.IsChecked).DisposeWith(cleanUp);
            });
        }

        private static string GetRunbookTypeDescription(RunbookType? value)
        {
            if (value == null)
                return string.Empty;

            return value switch
            {
                RunbookType.GraphPowerShell => CommonStrings.GraphPowerShellRunbookDescription,
                RunbookType.GraphPowerShellWorkflow => CommonStrings.GraphPowerShellWorkflowRunbookDescription,
                RunbookType.PowerShell => CommonStrings.PowerShellRunbookDescription,
                RunbookType.PowerShellWorkflow => CommonStrings.PowerShellWorkflowRunbookDescription,
                RunbookType.Python2 => CommonStrings.PythonRunbookDescription,
                RunbookType.Python3 => CommonStrings.Python3RunbookDescription,
                RunbookType.PowerShell7 => CommonStrings.PowerShell7RunbookDescription,
                _ => string.Empty,
            };
        }
    }
}
