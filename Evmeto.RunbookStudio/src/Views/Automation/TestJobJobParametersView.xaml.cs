/*
 * Dialog window for test job parameters: it lists the view model's Parameters, and its OK button
 * runs SaveAndClose.
 */
using System.Windows.Controls;

using ReactiveUI;

using Evmeto.RunbookStudio.ViewModels.Automation;

namespace Evmeto.RunbookStudio.Views.Automation
{
    /// <summary>
    /// Interaction logic for TestJobJobParametersView.xaml
    /// </summary>
    public partial class TestJobJobParametersView : ReactiveWindow<TestJobParametersViewModel>
    {
        public TestJobJobParametersView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.OneWayBind(ViewModel, vm => vm.Parameters, v => v.Parameters.ItemsSource));
                d(this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.OkButton));
                // The two-way DialogResult binding lets the view model set the window's result,
                // which closes a window opened with ShowDialog.
                d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
            });

        }
    }
}
