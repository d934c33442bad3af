/*
 * Drives a WPF dialog that adds or edits a Git profile. While the window is active it links the
 * profile name, user name, email, save command and dialog result to the text fields and the OK
 * button, and shows validation errors beside each field.
 */
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Interaction logic for AddOrUpdateGitProfileView.xaml
    /// </summary>
    public partial class AddOrUpdateGitProfileView : ReactiveWindow<AddOrUpdateGitProfileViewModel>
    {
        public AddOrUpdateGitProfileView()
        {
            InitializeComponent();

            // Keeps ViewModel in step with a DataContext set from outside; a DataContext of any
            // other type yields null. With the binding below, either property can be assigned
            // first.
            DataContextChanged += (s, e) => { ViewModel = e.NewValue as AddOrUpdateGitProfileViewModel; };

            this.WhenActivated(d =>
            {
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(d);

                this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.OkButton)
                    .DisposeWith(d);

                // The profile name can only be typed when Profile is null, so an existing
                // profile's name stays fixed while it is edited.
                this.OneWayBind(ViewModel, vm => vm.Profile, v => v.ProfileNameField.IsEnabled, x => x == null)
                    .DisposeWith(d);

                // Validation is looked up by these property-name strings, so each must match the
                // view model's property name exactly.
                this.BindValidation(ViewModel, v => v.ProfileNameField, "ProfileName")
                    .DisposeWith(d);
                this.BindValidation(ViewModel, v => v.NameField, "Name")
                    .DisposeWith(d);
                this.BindValidation(ViewModel, v => v.EmailField, "Email")
                    .DisposeWith(d);

                this.Bind(ViewModel, vm => vm.ProfileName, v => v.ProfileNameField.Text)
                    .DisposeWith(d);
                this.Bind(ViewModel, vm => vm.Name, v => v.NameField.Text)
                    .DisposeWith(d);
                this.Bind(ViewModel, vm => vm.Email, v => v.EmailField.Text)
                    .DisposeWith(d);
                this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult)
                    .DisposeWith(d);
            });
        }
    }
}
