/*
 * Displays one runbook parameter: its name, whether it is required, its type name, and delete and
 * update buttons, all bound one way from the view model.
 */
using System.Windows;
using ReactiveUI;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using System.Reactive.Disposables;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    /// <summary>
    /// Interaction logic for RunbookParameterView.xaml
    /// </summary>
    public partial class RunbookParameterView : ReactiveUserControl<RunbookParameterViewModel>
    {
        public RunbookParameterView()
        {
            InitializeComponent();
            // Nothing here copies DataContext into ViewModel, so ViewModel must be assigned
            // directly; DataContext then follows it.
            this.WhenActivated(d =>
            {
             d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
             d(this.OneWayBind(ViewModel, vm => vm.Name, v => v.NameText.Text));
             d(this.OneWayBind(ViewModel, vm => vm.IsRequired, v => v.NameText.FontWeight, x => x ? FontWeights.Medium : FontWeights.Normal));
             d(this.OneWayBind(ViewModel, vm => vm.IsRequired, v => v.IsRequiredText.Text, x => x ? "Mandatory" : "Optional"));
             // Removes every "System." occurrence, so "System.String" shows as "String"; a null
             // type name shows as empty text.
             d(this.OneWayBind(ViewModel, vm => vm.TypeName, v => v.TypeNameText.Text, x => x?.Replace("System.", "") ?? ""));
             d(this.OneWayBind(ViewModel, vm => vm.Delete, v => v.DeleteButton.Command));
             d(this.OneWayBind(ViewModel, vm => vm.Update, v => v.UpdateButton.Command));
            });
        }
    }
}
