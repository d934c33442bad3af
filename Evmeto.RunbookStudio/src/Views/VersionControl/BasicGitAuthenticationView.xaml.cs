/*
 * Code-behind for the basic Git sign-in view, binding its controls to the view model while the
 * view is active. Unlike the advanced view, it has no host domain field or provider text, only the
 * token field, command buttons, editing and connection panels, avatar and user name.
 */
namespace Evmeto.RunbookStudio.Views.VersionControl
{
    using System.Reactive.Disposables;
    using ReactiveUI;
    using RunbookStudio.Converters;
    using ViewModels.VersionControl;

    /// <summary>
    /// Interaction logic for BasicGitAuthenticationView.xaml
    /// </summary>
    public partial class BasicGitAuthenticationView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BasicGitAuthenticationView"/> class.
        /// </summary>
        public BasicGitAuthenticationView()
        {
            InitializeComponent();

            // Each binding is registered with cleanUp, so deactivation disposes it and the next
            // activation binds again.
            this.WhenActivated(cleanUp =>
            {
                this.BindCommand(ViewModel, vm => vm.Cancel, v => v.CancelButton).DisposeWith(cleanUp);
                this.BindCommand(ViewModel, vm => vm.Connect, v => v.ConnectButton).DisposeWith(cleanUp);
                this.BindCommand(ViewModel, vm => vm.Disconnect, v => v.DisconnectButton).DisposeWith(cleanUp);
                this.BindCommand(ViewModel, vm => vm.Edit, v => v.EditButton).DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.IsEditing, v => v.EditPanel.Visibility, null, new BooleanToVisibilityTypeConverter()).DisposeWith(cleanUp);
                this.OneWayBind(ViewModel, vm => vm.IsEditing, v => v.ConnectedPanel.Visibility, BooleanToVisibilityHint.Inverse, new BooleanToVisibilityTypeConverter()).DisposeWith(cleanUp);
                this.OneWayBind(ViewModel, vm => vm.IsConnected, v => v.CancelButton.Visibility, null, new BooleanToVisibilityTypeConverter()).DisposeWith(cleanUp);

                // Avatar holds a string that Base64StringToImageConverter turns into the image
                // source.
                this.OneWayBind(ViewModel, vm => vm.Avatar, v => v.AvatarImage.Source, null, new Base64StringToImageConverter()).DisposeWith(cleanUp);
                this.OneWayBind(ViewModel, vm => vm.UserName, v => v.UserNameText.Text).DisposeWith(cleanUp);

                // Two-way binding keeps PersonalAccessToken and the field's Password in step in
                // both directions.
                this.Bind(ViewModel, vm => vm.PersonalAccessToken, v => v.PersonalAccessTokenField.Password).DisposeWith(cleanUp);
            });
        }
    }
}
