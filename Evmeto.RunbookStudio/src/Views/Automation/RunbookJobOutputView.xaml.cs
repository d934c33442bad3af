/*
 * Displays a runbook job's output by pushing the view model's document into a control once the
 * control is activated.
 */
using System.Reactive.Disposables;
using ReactiveUI;

using Evmeto.RunbookStudio.ViewModels.Automation;

namespace Evmeto.RunbookStudio.Views.Automation
{
    /// <summary>
    /// Interaction logic for RunbookJobOutputView.xaml
    /// </summary>
    public partial class RunbookJobOutputView : ReactiveUserControl<RunbookJobOutputViewModel>
    {
        public RunbookJobOutputView()
        {
            InitializeComponent();
            this.WhenActivated(
                cleanUp =>
                {
                    this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(cleanUp);
                    // One-way only: each new JobOutput value replaces the control's whole
                    // Document, and edits there never reach the view model.
                    this.OneWayBind(this.ViewModel, vm => vm.JobOutput, v => v.JobOutput.Document).DisposeWith(cleanUp);
                }
                );
        }
    }
}
