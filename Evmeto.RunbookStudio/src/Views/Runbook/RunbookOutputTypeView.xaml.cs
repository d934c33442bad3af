/*
 * Shows one runbook output type as a row that switches between read-only text and an editable
 * field. TypeName is bound in both directions to both controls, so they always show the same
 * value. IsSelected picks which of the two is visible: when true the field shows and the text
 * block collapses, and when false the reverse happens. The Delete command is wired to the row's
 * delete button, and every binding is released when the view deactivates.
 */
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using ReactiveUI;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    /// <summary>
    /// Interaction logic for RunbookOutputTypeView.xaml
    /// </summary>
    public partial class RunbookOutputTypeView : ReactiveUserControl<RunbookOutputTypeViewModel>
    {
        public RunbookOutputTypeView()
        {
            InitializeComponent();
            
            this.WhenActivated(d =>
                               {
                                   d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                                   d(this.Bind(this.ViewModel,
                                               vm => vm.TypeName,
                                               v => v.TypeNameTextBlock.Text));

                                   d(this.Bind(this.ViewModel,
                                               vm => vm.TypeName,
                                               v => v.TypeNameField.Text));

                                   d(this.BindCommand(this.ViewModel,
                                                      vm => vm.Delete,
                                                      v => v.DeleteButton));

                                   // The conversion lambda maps the boolean straight to a
                                   // Visibility value, so no converter object is needed here.
                                   d(this.OneWayBind(this.ViewModel,
                                                     vm => vm.IsSelected,
                                                     v => v.TypeNameTextBlock.Visibility,
                                                     x => x ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible));

                                   d(this.OneWayBind(this.ViewModel,
                                                     vm => vm.IsSelected,
                                                     v => v.TypeNameField.Visibility,
                                                     x => x ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed));
                               });
        }

    
    }
}
