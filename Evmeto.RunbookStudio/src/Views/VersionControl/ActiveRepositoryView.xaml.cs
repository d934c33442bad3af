/*
 * Hosts the active repository: the view model drives the working-directory view and the resource
 * tree. Activation creates the bindings, and deactivation disposes them.
 */
using Infragistics.Controls.Menus;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Interaction logic for ActiveRepositoryView.xaml
    /// </summary>
    public partial class ActiveRepositoryView : ReactiveUserControl<ActiveRepositoryViewModel>
    {
        public ActiveRepositoryView()
        {
            InitializeComponent();

            // Keeps ViewModel in step with a DataContext set from outside. Any other DataContext
            // type sets ViewModel to null.
            this.DataContextChanged += (s, e) => ViewModel = e.NewValue as ActiveRepositoryViewModel;

            this.WhenActivated((CompositeDisposable cleanUp) =>
            {
                // Copies ViewModel back into DataContext so that XAML bindings see the same object
                // that the line above assigned.
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanUp);

                // The WorkingDirectory view model becomes the ViewModel of the hosted
                // WorkingDirectoryHost view.
                this.OneWayBind(ViewModel, vm => vm.WorkingDirectory, v => v.WorkingDirectoryHost.ViewModel)
                    .DisposeWith(cleanUp);

                // Children fill the ResourceTree.
                this.OneWayBind(ViewModel, vm => vm.Children, v => v.ResourceTree.ItemsSource)
                    .DisposeWith(cleanUp);
            });
        }
    }
}
