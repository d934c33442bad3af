/*
 * Connects a code viewer dialog to its view model while the view is active, and disposes every
 * binding on deactivation.
 */
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook;

public partial class CodeViewerView
{
    public CodeViewerView()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
            d(this.OneWayBind(ViewModel, vm => vm.Close, v => v.OkButton.Command));
            d(this.OneWayBind(ViewModel, vm => vm.Copy, v => v.CopyButton.Command));
            d(this.Bind(ViewModel, vm => vm.Code, v => v.Code.Text));
            // Two-way, so ticking the splatting check box updates the view model's Splatting
            // option, and the box also reflects that option.
            d(this.Bind(ViewModel, vm => vm.Splatting, v => v.SplattinCheckBox.IsChecked));
            d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
        });
    }
}
