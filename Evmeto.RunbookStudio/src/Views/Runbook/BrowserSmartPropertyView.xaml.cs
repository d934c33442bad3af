/*
 * Binds a property editor view with a browse button to its view model on each activation, and
 * disposes those bindings on deactivation.
 */
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;
using System.Windows;

namespace Evmeto.RunbookStudio.Views.Runbook;

public partial class BrowserSmartPropertyView
{
    public BrowserSmartPropertyView()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
            d(this.OneWayBind(ViewModel, vm => vm.Label, v => v.Label.Content));
            d(this.OneWayBind(ViewModel, vm => vm.Description, v => v.HintTextBox.ToolTip));
            // Mandatory properties get a Medium label weight, and all others Normal.
            d(this.OneWayBind(ViewModel, vm => vm.IsMandatory, v => v.Label.FontWeight, x => x ? FontWeights.Medium : FontWeights.Normal));
            d(this.OneWayBind(ViewModel, vm => vm.Value, v => v.ValueField.ToolTip));
            d(this.BindCommand(ViewModel, vm => vm.Browse, v => v.BrowseButton));
            // Two-way binding, so typed text and a value set by the Browse command both reach
            // Value, which also feeds the tooltip above.
            d(this.Bind(ViewModel, vm => vm.Value, v => v.ValueField.Text));
        });
    }
}
