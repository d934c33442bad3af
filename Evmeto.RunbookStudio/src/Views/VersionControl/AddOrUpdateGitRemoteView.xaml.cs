/*
 * Runs a WPF dialog for adding or editing a Git remote. It binds the name, URL, save command and
 * dialog result between the view model and the window for as long as the window is active, and
 * releases them all on deactivation.
 */
using System.Reactive.Disposables;
using System.Windows;
using ReactiveUI;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.VersionControl;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Interaction logic for AddOrUpdateGitRemoteView.xaml
    /// </summary>
    public partial class AddOrUpdateGitRemoteView : ReactiveWindow<AddOrUpdateGitRemoteViewModel>
    {
        public AddOrUpdateGitRemoteView()
        {
            this.InitializeComponent();

            this.WhenActivated(d =>
            {
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(d);

                this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.OkButton)
                    .DisposeWith(d);

                // The title reflects the mode: a null Remote means a new remote is being created,
                // otherwise an existing one is being edited.
                this.OneWayBind(ViewModel, vm => vm.Remote, v => v.Title, x => x == null ? "New Git Remote" : "Edit Git Remote")
                    .DisposeWith(d);

                // Errors are matched by property-name strings, which must equal the view model's
                // Name and Url properties.
                this.BindValidation(ViewModel, v => v.NameField, "Name")
                    .DisposeWith(d);
                this.BindValidation(ViewModel, v => v.UrlField, "Url")
                    .DisposeWith(d);

                this.Bind(ViewModel, vm => vm.Name, v => v.NameField.Text)
                    .DisposeWith(d);
                this.Bind(ViewModel, vm => vm.Url, v => v.UrlField.Text)
                    .DisposeWith(d);
                this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult)
                    .DisposeWith(d);
            });
        }
    }
}
