/*
 * Shows a form for cloning a Bitbucket repository into a local destination, wiring a ReactiveUI
 * view model to its controls. On activation it sets the view model as DataContext and binds the
 * Browse command, validation on the destination and repository fields, the repository list and
 * selection, a read-only full path and the editable destination. Every binding is disposed when
 * the view deactivates.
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
    /// Interaction logic for CloneFromBitbucketView.xaml
    /// </summary>
    public partial class CloneFromBitbucketView : ReactiveUserControl<ViewModels.VersionControl.CloneFromBitbucketViewModel>
    {
        public CloneFromBitbucketView()
        {
            InitializeComponent();

            // Bindings exist only while the view is active. The disposables collection tears them
            // down on deactivation, and they are rebuilt on the next activation.
            this.WhenActivated(disposables =>
            {
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(disposables);

                this.BindCommand(this.ViewModel, vm => vm.Browse, v => v.BrowseButton)
                    .DisposeWith(disposables);

                this.BindValidation(this.ViewModel, v => v.DestinationField, "Destination")
                    .DisposeWith(disposables);

                this.BindValidation(this.ViewModel, v => v.RepositoryField, "Repository")
                    .DisposeWith(disposables);

                // The list is bound before the selection so that a selected repository can be
                // matched against items that are already present.
                this.OneWayBind(this.ViewModel, vm => vm.Repositories, v => v.RepositoryField.ItemsSource)
                    .DisposeWith(disposables);

                // Remember: A one way bind to this causes NPE in WPF Reflection code, so use two way
                this.Bind(this.ViewModel, vm => vm.Repository, v => v.RepositoryField.SelectedItem)
                    .DisposeWith(disposables);

                this.OneWayBind(this.ViewModel, vm => vm.FullPath, v => v.FullPathText.Text)
                    .DisposeWith(disposables);

                this.Bind(this.ViewModel, vm => vm.Destination, v => v.DestinationField.Text)
                    .DisposeWith(disposables);
            });
        }
    }
}
