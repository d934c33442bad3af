/*
 * Wires the on-premises GitLab clone form to its CloneFromGitLabOnPremViewModel while the control
 * is active: the browse button runs the view model's Browse command, the repository picker and
 * destination box bind both ways, and FullPath is shown read-only. All bindings are disposed
 * through the activation scope when the view deactivates.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

using ReactiveUI;

using FluentValidation;

using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.VersionControl;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    public partial class CloneFromGitLabOnPremView : ReactiveUserControl<CloneFromGitLabOnPremViewModel>
    {
        public CloneFromGitLabOnPremView()
        {
            InitializeComponent();

            this.WhenActivated(cleanUp =>
            {
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanUp);

                // BindCommand ties both the button's clicks and its enabled state to Browse.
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

                this.OneWayBind(ViewModel, vm => vm.Repositories, v => v.RepositoryField.ItemsSource)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.FullPath, v => v.FullPathText.Text)
                    .DisposeWith(cleanUp);

                this.Bind(ViewModel,
                          vm => vm.Repository,
                          v => v.RepositoryField.SelectedItem)
                    .DisposeWith(cleanUp);

                // Two-way: text the user types updates Destination, and any change to Destination
                // in the view model rewrites the field.
                this.Bind(this.ViewModel,
                         vm => vm.Destination,
                         v => v.DestinationField.Text)
                    .DisposeWith(cleanUp);
            });
        }
    }
}
