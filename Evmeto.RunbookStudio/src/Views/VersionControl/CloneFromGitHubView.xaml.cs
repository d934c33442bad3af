/*
 * Code-behind for the GitHub clone form: once the control is activated, it ties the repository
 * picker, destination box, full-path text and browse button to a CloneFromGitHubViewModel. Every
 * binding is added to the activation's disposable set, so all of them are torn down when the view
 * deactivates and rebuilt on the next activation.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

using ReactiveUI;

using FluentValidation;

using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.ViewModels.VersionControl;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    public partial class CloneFromGitHubView : ReactiveUserControl<CloneFromGitHubViewModel>
    {
        public CloneFromGitHubView()
        {
            InitializeComponent();

            this.WhenActivated(cleanUp =>
            {
                // Mirrors ViewModel into DataContext so any XAML bindings see the same view model,
                // including after it is replaced.
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanUp);

                this.BindCommand(ViewModel, vm => vm.Browse, v => v.BrowseButton)
                    .DisposeWith(cleanUp);

                this.BindValidation(this.ViewModel,
                                    v => v.DestinationField,
                                    "Destination")
                    .DisposeWith(cleanUp);

                this.BindValidation(this.ViewModel,
                                    v => v.RepositoryField,
                                    "Repository")
                    .DisposeWith(cleanUp);

                // The list is bound before the two-way selection below, so the selected repository
                // has an item in the list to match.
                this.OneWayBind(ViewModel, vm => vm.Repositories, v => v.RepositoryField.ItemsSource)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.FullPath, v => v.FullPathText.Text)
                    .DisposeWith(cleanUp);

                this.Bind(ViewModel,
                          vm => vm.Repository,
                          v => v.RepositoryField.SelectedItem)
                    .DisposeWith(cleanUp);

                this.Bind(this.ViewModel,
                         vm => vm.Destination,
                         v => v.DestinationField.Text)
                    .DisposeWith(cleanUp);
            });
        }
    }
}
