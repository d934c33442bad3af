/*
 * Connects the Bitbucket sign-in control to its view model through ReactiveUI bindings. While the
 * control is active, four buttons run the Cancel, Connect, Disconnect and Edit commands. IsEditing
 * and IsConnected decide which panels and buttons are visible, and the user name and password
 * fields are bound both ways. All bindings are disposed when the control deactivates.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;
using Evmeto.RunbookStudio.Controls;
using Evmeto.RunbookStudio.Converters;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;
using ReactiveUI.Wpf;
using Action = System.Action;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Interaction logic for BitbucketAuthenticationView.xaml
    /// </summary>
    public partial class BitbucketAuthenticationView : ReactiveUserControl<BitbucketAuthenticationViewModel>
    {    
        public BitbucketAuthenticationView()
        {
            InitializeComponent();
            // The bindings are built inside WhenActivated so each one is registered with cleanUp,
            // released on deactivation, and built again on the next activation.
            this.WhenActivated(cleanUp =>
            {
                this.BindCommand(ViewModel, vm => vm.Cancel, v => v.CancelButton)
                    .DisposeWith(cleanUp);
                this.BindCommand(ViewModel, vm => vm.Connect, v => v.ConnectButton)
                    .DisposeWith(cleanUp);
                this.BindCommand(ViewModel, vm => vm.Disconnect, v => v.DisconnectButton)
                    .DisposeWith(cleanUp);
                this.BindCommand(ViewModel, vm => vm.Edit, v => v.EditButton)
                    .DisposeWith(cleanUp);
                
                this.OneWayBind(ViewModel, vm => vm.IsEditing, v => v.EditPanel.Visibility, null, new BooleanToVisibilityTypeConverter())
                    .DisposeWith(cleanUp);

                // IsEditing also drives ConnectedPanel, but with the Inverse hint, so one flag
                // switches the editing panel and the connected panel in opposite directions.
                this.OneWayBind(ViewModel, vm => vm.IsEditing, v => v.ConnectedPanel.Visibility, BooleanToVisibilityHint.Inverse, new BooleanToVisibilityTypeConverter())
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.IsConnected, v => v.CancelButton.Visibility, null, new BooleanToVisibilityTypeConverter())
                    .DisposeWith(cleanUp);

                // Avatar is held as a Base64 string and is converted to an image source for
                // display.
                this.OneWayBind(ViewModel, vm => vm.Avatar, v => v.AvatarImage.Source, null, new Base64StringToImageConverter())
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.UserName, v => v.UserNameText.Text)
                    .DisposeWith(cleanUp);

                this.Bind(ViewModel,
                    vm => vm.Password,
                    v => v.PasswordField.Password)
                    .DisposeWith(cleanUp);

                // UserName is bound twice, two-way to the edit field and one-way to UserNameText,
                // so typing in the field also changes the displayed name.
                this.Bind(ViewModel,
                    vm => vm.UserName,
                    v => v.UserNameField.Text)
                    .DisposeWith(cleanUp);

            });
        }
    }
}
