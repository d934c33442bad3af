/*
 * Backs a WPF dialog for creating a Git branch. While the window is active it links the view
 * model's branch list, new branch name, source branch, save command and dialog result to the XAML
 * controls, with validation shown on the name and source fields. Every binding goes to the
 * activation disposable, so all of them are released together when the window deactivates.
 */
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Extensions;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Interaction logic for AddGitBranchView.xaml
    /// </summary>
    public partial class AddGitBranchView : ReactiveWindow<AddGitBranchViewModel>
    {
        public AddGitBranchView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(d);

                // The list is bound before the SelectedItem binding below, so the chosen source
                // branch can refer to an item that is already present.
                this.OneWayBind(ViewModel, vm => vm.Branches, v => v.BranchesField.ItemsSource)
                    .DisposeWith(d);

                this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.OkButton)
                    .DisposeWith(d);

                // This is two-way: when the view model sets DialogResult, the window's
                // DialogResult changes, which in WPF closes a window opened with ShowDialog.
                this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult)
                    .DisposeWith(d);

                this.Bind(ViewModel, vm => vm.BranchName, v => v.BranchNameField.Text)
                    .DisposeWith(d);

                this.BindValidation(ViewModel, vm => vm.BranchName, v => v.BranchNameField)
                    .DisposeWith(d);

                this.Bind(ViewModel, vm => vm.BranchFrom, v => v.BranchesField.SelectedItem)
                    .DisposeWith(d);

                this.BindValidation(ViewModel, vm => vm.BranchFrom, v => v.BranchesField)
                    .DisposeWith(d);
            });
        }

    }
}
