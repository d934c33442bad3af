/*
 * Connects the GitLab clone form to a CloneFromGitLabViewModel each time the control is activated,
 * binding the repository list and choice, the destination text, the computed full path and the
 * browse command. Registering each binding with cleanUp means deactivation disposes them, so a
 * view that is activated again does not pile up duplicate subscriptions.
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
    public partial class CloneFromGitLabView : ReactiveUserControl<CloneFromGitLabViewModel>
    {
        public CloneFromGitLabView()
        {
            InitializeComponent();

            this.WhenActivated(cleanUp =>
            {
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

                this.OneWayBind(ViewModel, vm => vm.Repositories, v => v.RepositoryField.ItemsSource)
                    .DisposeWith(cleanUp);

                // OneWayBind means FullPath flows only from the view model, so the text cannot be
                // edited back into it.
                this.OneWayBind(ViewModel, vm => vm.FullPath, v => v.FullPathText.Text)
                    .DisposeWith(cleanUp);

                // Two-way binding, so choosing a repository sets Repository, and a value set in
                // the view model selects that item.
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
