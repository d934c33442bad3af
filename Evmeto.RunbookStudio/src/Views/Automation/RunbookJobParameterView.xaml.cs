/*
 * Keeps this view's ViewModel and DataContext in step, so the view works whether its data context
 * or its view model is set first.
 */
using System.Reactive.Linq;
using System.Windows.Controls;
using ReactiveUI;
using Evmeto.RunbookStudio.ViewModels.Automation;

namespace Evmeto.RunbookStudio.Views.Automation
{
    /// <summary>
    /// Interaction logic for RunbookJobParameterView.xaml
    /// </summary>
    public partial class RunbookJobParameterView : RunbookJobParameterViewBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public RunbookJobParameterView()
        {
            InitializeComponent();

            // A DataContext of any other non-null type makes this cast throw.
            DataContextChanged += (sender, e) => ViewModel = (RunbookJobParameterViewModel)e.NewValue;

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext));
            });
        }
    }
}
