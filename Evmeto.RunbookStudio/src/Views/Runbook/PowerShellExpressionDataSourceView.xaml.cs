using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using Infragistics.Controls.Menus;
using Infragistics.Documents.RichText;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    /// <summary>
    /// Interaction logic for PowerShellExpressionDataSourceView.xaml
    /// </summary>
    public partial class PowerShellExpressionDataSourceView
    {
        public PowerShellExpressionDataSourceView()
        {
            InitializeComponent();
            // A soft cast, unlike the parameter set view: a DataContext of another type leaves
            // ViewModel null.
            DataContextChanged += (sender, e) => ViewModel = e.NewValue as PowerShellExpressionDataSourceViewModel;

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                // Two-way, so typing in the text box writes straight into the view model's Code.
                d(this.Bind(ViewModel, vm => vm.Code, v => v.Expression.Text));
            });
        }

        private void PowerShellExpressionDataSourceView_OnLoaded(object sender, RoutedEventArgs e)
        {
            // doing this here rahter than in MenuItemDockExtensions as context menu ViewModel is created after the View
            // is constructed. It's therefore not available when the XAML is loaded.

            // Attaching the context menu manager must be done in the Loaded event as there's a known issue
            // http://help.infragistics.com/Help/Doc/WPF/2017.1/CLR4.0/html/ContextMenus.html
            // "However, note that you must add an additional step when you wish to use the ContextMenuManager with a
            // XamTextEditor or XamRichTextEditor. In that case, you'll need to attach the ContextMenuManager after the
            // XamTextEditor or XamRichTextEditor has loaded, rather than after the XamTextEditor or XamRichTextEditor's
            // constructor has been called."
            var contextMenuManager = new ContextMenuManager {ContextMenu = ViewModel?.ContextMenu };
            // The context menu is read from the view model when the control loads, so a view model
            // assigned after loading keeps the earlier menu, possibly none.
            ContextMenuService.SetManager(Expression, contextMenuManager);
        }
    }
}
