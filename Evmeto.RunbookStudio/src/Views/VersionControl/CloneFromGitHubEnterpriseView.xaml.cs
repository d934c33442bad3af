/*
 * Shows a form for cloning a repository from GitHub Enterprise, where the user picks an
 * organization, then a repository, then a local destination. While the view is active it sets the
 * view model as DataContext and binds the Browse command, validation on the three fields, both
 * item lists and their selections, the full path text and the destination. Each binding is
 * disposed on deactivation.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Reactive.Disposables;
using Evmeto.RunbookStudio.Extensions;

using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Interaction logic for CloneFromGitHubEnterpriseView.xaml
    /// </summary>
    public partial class CloneFromGitHubEnterpriseView : ReactiveUserControl<ViewModels.VersionControl.CloneFromGitHubEnterpriseViewModel>
    {
        public CloneFromGitHubEnterpriseView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                // Setting DataContext to the view model lets any XAML bindings resolve against it,
                // and keeps following the view model if it is later replaced.
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(disposables);

                this.BindCommand(this.ViewModel, vm => vm.Browse, v => v.BrowseButton)
                    .DisposeWith(disposables);

                this.BindValidation(this.ViewModel, v => v.DestinationField, "Destination")
                    .DisposeWith(disposables);

                this.BindValidation(this.ViewModel, v => v.OrganizationField, "Organization")
                    .DisposeWith(disposables);

                this.BindValidation(this.ViewModel, v => v.RepositoryField, "Repository")
                    .DisposeWith(disposables);

                // Both item lists are bound before their two-way selection bindings so that a
                // selected value can match an existing item.
                this.OneWayBind(this.ViewModel, vm => vm.Organizations, v => v.OrganizationField.ItemsSource)
                    .DisposeWith(disposables);

                this.OneWayBind(this.ViewModel, vm => vm.Repositories, v => v.RepositoryField.ItemsSource)
                    .DisposeWith(disposables);

                // The full path is display-only, so changes flow from the view model to the text
                // and never back.
                this.OneWayBind(this.ViewModel, vm => vm.FullPath, v => v.FullPathText.Text)
                    .DisposeWith(disposables);

                // Remember: A one way bind to this causes NPE in WPF Reflection code, so use two way
                this.Bind(this.ViewModel, vm => vm.Organization, v => v.OrganizationField.SelectedItem)
                    .DisposeWith(disposables);

                // Remember: A one way bind to this causes NPE in WPF Reflection code, so use two way
                this.Bind(this.ViewModel, vm => vm.Repository, v => v.RepositoryField.SelectedItem)
                    .DisposeWith(disposables);

                this.Bind(this.ViewModel, vm => vm.Destination, v => v.DestinationField.Text)
                    .DisposeWith(disposables);
            });
        }
    }
}
