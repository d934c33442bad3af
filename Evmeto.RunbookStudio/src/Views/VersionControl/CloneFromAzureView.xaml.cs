/*
 * Binds the clone-from-Azure control to its view model while the control is active. The bindings
 * cover the Browse command, the repository list and selection, the destination text, a read-only
 * full path and validation on the two input fields. Every binding is disposed through cleanUp when
 * the control deactivates.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;
using Evmeto.RunbookStudio.Controls;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;
using ReactiveUI.Wpf;
using Action = System.Action;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Interaction logic for CloneFromAzureView.xaml
    /// </summary>
    public partial class CloneFromAzureView : ReactiveUserControl<CloneFromAzureViewModel>
    {
        public CloneFromAzureView()
        {
            InitializeComponent();

            this.WhenActivated(cleanUp =>    
            {
                // The view model is also copied into DataContext whenever it changes, so bindings
                // declared in the XAML markup resolve against the same object as these code
                // bindings.
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanUp);

                this.BindCommand(ViewModel, vm => vm.Browse, v => v.BrowseButton)
                    .DisposeWith(cleanUp);

                // Validation results for the view model's Destination and Repository rules are
                // attached to their fields, and the string names pick which rule each field shows.
                this.BindValidation(ViewModel, v => v.DestinationField, "Destination")
                    .DisposeWith(cleanUp);

                this.BindValidation(ViewModel, v => v.RepositoryField, "Repository")
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.Repositories, v => v.RepositoryField.ItemsSource)
                    .DisposeWith(cleanUp);

                // FullPath is only displayed: it is read from the view model and never written
                // back.
                this.OneWayBind(ViewModel, vm => vm.FullPath, v => v.FullPathText.Text)
                    .DisposeWith(cleanUp);

                // The ComboBox items come from Repositories above, and its SelectedItem is kept
                // two-way in sync with Repository.
                this.Bind(ViewModel, 
                    vm => vm.Repository,
                    v => v.RepositoryField.SelectedItem)
                    .DisposeWith(cleanUp);

                this.Bind(ViewModel,
                    vm => vm.Destination,
                    v => v.DestinationField.Text)
                    .DisposeWith(cleanUp);
            });
        }
    }
}
