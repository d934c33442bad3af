/*
 * Binds a diagnostics dialog to its view model while it is active. The close and copy commands go
 * to the OK and Copy buttons, and the diagnostics text and DialogResult are bound both ways.
 */
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook;

public partial class DiagnosticsView
{
    public DiagnosticsView()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
            d(this.OneWayBind(ViewModel, vm => vm.Close, v => v.OkButton.Command));
            d(this.OneWayBind(ViewModel, vm => vm.Copy, v => v.CopyButton.Command));
            d(this.Bind(ViewModel, vm => vm.Diagnostics, v => v.Diagnostics.Text));
            d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
        });
    }
}
