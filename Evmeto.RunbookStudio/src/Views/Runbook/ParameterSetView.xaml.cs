/*
 * Shows a parameter set's display name and syntax as read-only text, keeping ViewModel and
 * DataContext in step.
 */
using ReactiveUI;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Views.Runbook {
    
    
    /// <summary>
    /// ParameterSetView
    /// </summary>
    public partial class ParameterSetView : ReactiveUserControl<ParameterSetViewModel> {
        public ParameterSetView()
        {
            InitializeComponent();
            // The hard cast throws InvalidCastException if DataContext becomes anything other than
            // a ParameterSetViewModel; null passes through.
            DataContextChanged += (sender, e) => ViewModel = (ParameterSetViewModel)e.NewValue;

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.OneWayBind(ViewModel, vm => vm.DisplayName, v => v.ParameterSetName.Text));
                d(this.OneWayBind(ViewModel, vm => vm.Syntax, v => v.Syntax.Text));
            });
        }
    }
}
