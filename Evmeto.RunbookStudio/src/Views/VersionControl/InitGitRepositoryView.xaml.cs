/*
 * Code-behind for the new-repository dialog: it binds the profile, name and destination fields,
 * the two include checkboxes and the full path text to the view model. It also attaches validation
 * to the three fields and wires the browse and OK buttons to commands. Each binding is passed to
 * d, so it is disposed when the window deactivates.
 */
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;
using System.Windows;

namespace Evmeto.RunbookStudio.Views.VersionControl;
/// <summary>
/// Interaction logic for InitGitRepositoryView.xaml
/// </summary>
public partial class InitGitRepositoryView : ReactiveWindow<InitGitRepositoryViewModel>
{
    public InitGitRepositoryView()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
            d(this.BindCommand(ViewModel, vm => vm.Browse, v => v.BrowseButton));
            d(this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.OkButton));
            // The property names come from nameof, so renaming a view model property keeps these
            // validation links matched.
            d(this.BindValidation(ViewModel, v => v.ProfileField, nameof(ViewModel.Profile)));
            d(this.BindValidation(ViewModel, v => v.RepositoryNameField, nameof(ViewModel.RepositoryName)));
            d(this.BindValidation(ViewModel, v => v.PathField, nameof(ViewModel.Destination)));


            d(this.OneWayBind(ViewModel, vm => vm.Profiles, v => v.ProfileField.ItemsSource));
            // One-way only: the full path is read from the view model and cannot be edited here.
            d(this.OneWayBind(ViewModel, vm => vm.FullPath, v => v.FullPathText.Text));

            d(this.Bind(ViewModel, vm => vm.Destination, v => v.PathField.Text));
            d(this.Bind(ViewModel, vm => vm.RepositoryName, v => v.RepositoryNameField.Text));
            d(this.Bind(ViewModel, vm => vm.Profile, v => v.ProfileField.SelectedItem));
            d(this.Bind(ViewModel, vm => vm.IncludeGitIgnore, v => v.IncludeGitIgnoreCheckbox.IsChecked));
            d(this.Bind(ViewModel, vm => vm.IncludeReadme, v => v.IncludeReadmeCheckbox.IsChecked));

            // Two-way, so a DialogResult set by the view model reaches the window.
            d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
        });
    }
}
