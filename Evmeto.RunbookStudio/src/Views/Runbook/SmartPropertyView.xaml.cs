/*
 * Displays a labelled property with a list of values, help text and a required marker, all fed
 * one-way from the view model.
 */
using System.Reactive.Disposables;
using ReactiveUI;

using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    /// <summary>
    /// A view for a smart property
    /// </summary>
    public partial class SmartPropertyView : ReactiveUserControl<SmartPropertyViewModel>
    {
        public SmartPropertyView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                // Passing each binding to d ties its lifetime to activation, the same as
                // DisposeWith in the other views.
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                
                d(this.OneWayBind(ViewModel, vm => vm.Values, v => v.Value.ItemsSource));
                // Description becomes the label's help text, not a separate control.
                d(this.OneWayBind(ViewModel, vm => vm.Description, v => v.Label.HelpText));
                d(this.OneWayBind(ViewModel, vm => vm.Label, x => x.Label.Label));
                d(this.OneWayBind(ViewModel, vm => vm.IsMandatory, v => v.Label.IsRequired));
            });
        }
    }
}
