using ReactiveUI;

using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    /// <summary>
    /// A view for a constant value data source; the template selector picks the editor for its
    /// value type
    /// </summary>
    public partial class ConstantValueDataSourceView : ReactiveUserControl<ConstantValueDataSourceViewModel>
    {
        public ConstantValueDataSourceView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
            });
        }
    }
}
