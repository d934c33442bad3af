/*
 * Shows a job stream's details in a dialog window, wiring the view model's text, copy and close
 * commands and dialog result to controls once the window is activated.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using ReactiveUI;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Views.Automation
{
    /// <summary>
    /// Base class - needed to get around generated code issues in the actual class
    /// </summary>
    public abstract class JobStreamDetailsViewBase : ReactiveWindow<JobStreamDetailsViewModel>
    {
    }

    /// <summary>
    /// Interaction logic for JobStreamDetailsView.xaml
    /// </summary>
    public partial class JobStreamDetailsView
    {
        public JobStreamDetailsView()
        {
            InitializeComponent();
            this.WhenActivated(
                cleanUp =>
                {
                    // Mirrors the view model into DataContext so markup bindings see the same
                    // object; every binding joins cleanUp, so deactivation drops them and
                    // reactivation does not stack duplicates.
                    this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(cleanUp);

                    // Two-way, so the view model can end the dialog by setting DialogResult.
                    this.Bind(this.ViewModel, vm => vm.DialogResult, v => v.DialogResult).DisposeWith(cleanUp);
                    this.OneWayBind(this.ViewModel, vm => vm.Details, v => v.DetailsBox.Text).DisposeWith(cleanUp);
                    this.BindCommand(this.ViewModel, vm => vm.CopyToClipboard, v => v.CopyToClipboardButton).DisposeWith(cleanUp);
                    this.BindCommand(this.ViewModel, vm => vm.Close, v => v.CloseButton).DisposeWith(cleanUp);
                }
                );
        }
    }
}
