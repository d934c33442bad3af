/*
 * Code-behind for a clone dialog. It lists the view model's clone options, writes the chosen entry
 * back as Repsository and passes that same object to the embedded repository selector. All
 * bindings are disposed through the activation scope.
 */
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    public partial class CloneRepositoryView : ReactiveWindow<CloneRepositoryViewModel>
    {
        public CloneRepositoryView()
        {
            InitializeComponent();

            this.WhenActivated((CompositeDisposable cleanUp) =>
            {
                this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(cleanUp);
                this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.OkButton).DisposeWith(cleanUp);
                this.OneWayBind(ViewModel, vm => vm.CloneOptions, v => v.CloneOptionsList.ItemsSource).DisposeWith(cleanUp);
                this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult).DisposeWith(cleanUp);
                // The list's SelectedValue and Repsository stay in sync both ways. The next
                // binding pushes each new selection into RepositorySelector, so the selector
                // always shows the option currently picked.
                this.Bind(ViewModel, vm => vm.Repsository, v => v.CloneOptionsList.SelectedValue).DisposeWith(cleanUp);
                this.OneWayBind(ViewModel, vm => vm.Repsository, v => v.RepositorySelector.ViewModel).DisposeWith(cleanUp);
            });
        }
    }
}
