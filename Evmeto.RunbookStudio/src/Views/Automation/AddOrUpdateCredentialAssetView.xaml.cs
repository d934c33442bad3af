/*
 * Code-behind for the dialog that creates or edits a credential asset. It implements IViewFor
 * itself and keeps its view model in a dependency property. On activation it binds the name, user
 * name, description and both password boxes two-way and attaches a validation binding to each. It
 * also wires the OK command and DialogResult, and every binding is disposed on deactivation.
 */
namespace Evmeto.RunbookStudio.Views.Automation
{
    using ReactiveUI;
    using Evmeto.RunbookStudio.Extensions;
    using Evmeto.RunbookStudio.ViewModels.Automation;
    using System.Reactive.Linq;
    using System.Windows;

    /// <summary>
    /// Interaction logic for AddOrUpdateCredentialAssetView.xaml.
    /// </summary>
    public partial class AddOrUpdateCredentialAssetView : IViewFor<AddOrUpdateCredentialAssetViewModel>
    {
        /// <summary>
        /// Backing store for the typed ViewModel property; registering under nameof(ViewModel)
        /// keeps the dependency property name matched to its CLR wrapper.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel),
            typeof(AddOrUpdateCredentialAssetViewModel),
            typeof(AddOrUpdateCredentialAssetView));

        /// <summary>
        /// Initializes a new instance of the <see cref="AddOrUpdateCredentialAssetView"/> class.
        /// </summary>
        public AddOrUpdateCredentialAssetView()
        {
            InitializeComponent();

            // Focus waits for Loaded so the name box is in a laid-out window before it takes
            // keyboard focus.
            Loaded += (sender, e) =>
            {
                CredentialName.Focus();
            };

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                // true gives "New Credential", false gives "Edit Credential".
                d(this.OneWayBind(ViewModel, vm => vm.IsNewCredential, v => v.Title, x => x ? "New Credential" : "Edit Credential"));

                d(this.Bind(ViewModel, vm => vm.CredentialName, v => v.CredentialName.Text));

                d(this.BindValidation(ViewModel, v => v.CredentialName, "CredentialName"));

                d(this.Bind(ViewModel, vm => vm.UserName, v => v.UserName.Text));

                d(this.BindValidation(ViewModel, v => v.UserName, "UserName"));
                d(this.BindValidation(ViewModel, v => v.Description, "Description"));

                // The name box is enabled only for a new credential; when editing, the existing
                // name cannot be changed here.
                d(this.Bind(ViewModel, vm => vm.IsNewCredential, v => v.CredentialName.IsEnabled));

                d(this.Bind(ViewModel, vm => vm.Description, v => v.Description.Text));
                // Each password box has its own view-model property and its own validation
                // binding.
                d(this.Bind(ViewModel, vm => vm.Password, v => v.Password.Password));

                d(this.BindValidation(ViewModel, v => v.Password, "Password"));

                d(this.Bind(ViewModel, vm => vm.ConfirmPassword, v => v.ConfirmPassword.Password));

                d(this.BindValidation(ViewModel, v => v.ConfirmPassword, "ConfirmPassword"));

                // The OK button runs SaveAndClose through its Command property.
                d(this.OneWayBind(ViewModel, vm => vm.SaveAndClose, v => v.Ok.Command));
                d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
            });
        }

        /// <summary>
        /// Non-generic member of IViewFor; the setter casts, so an object of another type throws
        /// InvalidCastException, while null is accepted.
        /// </summary>
        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = (AddOrUpdateCredentialAssetViewModel)value; }
        }

        /// <summary>
        /// Reads and writes go through ViewModelProperty, so the value is stored on the WPF object
        /// itself.
        /// </summary>
        public AddOrUpdateCredentialAssetViewModel ViewModel
        {
            get { return (AddOrUpdateCredentialAssetViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }
    }
}
