/*
 * A WPF view for cloning a repository from a URI, bound to a CloneFromUriViewModel only while it
 * is active. Every binding is created inside WhenActivated and added to cleanUp, so all of them
 * are disposed on deactivation and built again on the next activation.
 */
using System.Reactive.Disposables;
using System.Windows.Controls;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Interaction logic for CloneFromUriView.xaml
    /// </summary>
    public partial class CloneFromUriView : ReactiveUserControl<CloneFromUriViewModel>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CloneFromUriView"/> class.
        /// </summary>
        public CloneFromUriView()
        {
            InitializeComponent();

            this.WhenActivated(cleanUp =>
                {
                    // Copies ViewModel into DataContext so plain XAML bindings see the same
                    // object, and a later ViewModel swap reaches them too.
                    this.WhenAnyValue(x => x.ViewModel)
                        .BindTo(this, x => x.DataContext)
                        .DisposeWith(cleanUp);

                    this.BindCommand(ViewModel, vm => vm.Browse, v => v.BrowseButton)
                        .DisposeWith(cleanUp);

                    // The keys "Destination" and "Source" match the view-model properties bound
                    // two-way to these same fields at the end.
                    this.BindValidation(ViewModel, v => v.DestinationField, "Destination")
                        .DisposeWith(cleanUp);

                    this.BindValidation(ViewModel, v => v.CloneUriField, "Source")
                        .DisposeWith(cleanUp);


                    // FullPath only flows to the view; Source and Destination are two-way, so
                    // typing updates the view model and its changes flow back into the boxes.
                    this.OneWayBind(ViewModel, vm => vm.FullPath, v => v.FullPathText.Text)
                        .DisposeWith(cleanUp);

                    this.Bind(ViewModel, vm => vm.Source, v => v.CloneUriField.Text)
                        .DisposeWith(cleanUp);

                    this.Bind(ViewModel, vm => vm.Destination, v => v.DestinationField.Text)
                        .DisposeWith(cleanUp);
                });
        }
    }
}
