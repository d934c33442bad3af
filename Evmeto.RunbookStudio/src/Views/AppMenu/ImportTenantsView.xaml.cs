/*
 * Dialog for choosing a file of tenants to import. Each time the window activates, it makes the
 * view model the DataContext, two-way binds the file path, overwrite flag and dialog result, and
 * wires the browse and OK buttons to view model commands. Every binding is disposed with the
 * activation scope.
 */
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using ReactiveUI;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Evmeto.RunbookStudio.Views.AppMenu
{
    /// <summary>
    /// Interaction logic for ImportTenantsView.xaml
    /// </summary>
    public partial class ImportTenantsView : ReactiveWindow<ImportTenantsViewModel>
    {
        public ImportTenantsView()
        {
            InitializeComponent();

            this.WhenActivated(cleanUp =>
            {
                // Copies ViewModel into DataContext, so XAML bindings work against the same
                // instance.
                this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(cleanUp);

                this.Bind(this.ViewModel, vm => vm.FilePath, v => v.FilePathBox.Text).DisposeWith(cleanUp);
                this.Bind(this.ViewModel, vm => vm.Overwrite, v => v.OvewrwriteBox.IsChecked).DisposeWith(cleanUp);
                // WPF closes a window shown with ShowDialog once its DialogResult is set, so the
                // view model can end the dialog by setting this value.
                this.Bind(this.ViewModel, vm => vm.DialogResult, v => v.DialogResult).DisposeWith(cleanUp);

                this.BindCommand(this.ViewModel, vm => vm.Browse, v => v.BrowseButton).DisposeWith(cleanUp);
                this.BindCommand(this.ViewModel, vm => vm.SaveAndClose, v => v.OkButton).DisposeWith(cleanUp);
            });
        }
    }
}
