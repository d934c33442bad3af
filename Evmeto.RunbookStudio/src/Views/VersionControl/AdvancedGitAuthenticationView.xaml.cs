/*
 * Code-behind that wires the advanced Git sign-in view to its view model through ReactiveUI
 * bindings each time the view is activated. Four buttons run the view model's Cancel, Connect,
 * Disconnect and Edit commands. Editing state switches between the edit and connected panels, and
 * the host domain and token fields sync both ways with the view model.
 */
#nullable enable

using System.Reactive.Disposables;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Interaction logic for AdvancedGitAuthenticationView.xaml
    /// </summary>
    public partial class AdvancedGitAuthenticationView : AdvancedGitAuthenticationViewBase
    {
        public AdvancedGitAuthenticationView()
        {
            InitializeComponent();

            // Bindings are made only while the view is active; each is added to cleanUp so it is
            // disposed on deactivation and rebuilt on the next activation.
            this.WhenActivated(cleanUp =>
            {
                this.BindCommand(ViewModel, vm => vm.Cancel, v => v.CancelButton).DisposeWith(cleanUp);
                this.BindCommand(ViewModel, vm => vm.Connect, v => v.ConnectButton).DisposeWith(cleanUp);
                this.BindCommand(ViewModel, vm => vm.Disconnect, v => v.DisconnectButton).DisposeWith(cleanUp);
                this.BindCommand(ViewModel, vm => vm.Edit, v => v.EditButton).DisposeWith(cleanUp);
                
                // The tooltip is formatted from ProviderName, so a name of "X" gives "Runbook
                // Studio can connect to 'X' using personal access tokens."
                this.OneWayBind(ViewModel, vm => vm.ProviderName, v => v.PersonalAccessTokenField.ToolTip, x => $"Runbook Studio can connect to '{x}' using personal access tokens.").DisposeWith(cleanUp);
                this.OneWayBind(ViewModel, vm => vm.IsEditing, v => v.EditPanel.Visibility, null, new BooleanToVisibilityTypeConverter()).DisposeWith(cleanUp);
                this.OneWayBind(ViewModel, vm => vm.IsEditing, v => v.ConnectedPanel.Visibility, BooleanToVisibilityHint.Inverse, new BooleanToVisibilityTypeConverter()).DisposeWith(cleanUp);
                this.OneWayBind(ViewModel, vm => vm.Provider, v => v.HostDomainField.HelpText, x => $"The {x.GetDescription()} host domain.").DisposeWith(cleanUp);
                // Cancel is shown only while IsConnected is true.
                this.OneWayBind(ViewModel, vm => vm.IsConnected, v => v.CancelButton.Visibility, null, new BooleanToVisibilityTypeConverter()).DisposeWith(cleanUp);
                this.OneWayBind(ViewModel, vm => vm.Avatar, v => v.AvatarImage.Source, null, new RunbookStudio.Converters.Base64StringToImageConverter()).DisposeWith(cleanUp);
                this.OneWayBind(ViewModel, vm => vm.UserName, v => v.UserNameText.Text).DisposeWith(cleanUp);
                
                // Two-way binding: typing in the field updates HostDomain, and view model changes
                // refill the field.
                this.Bind(ViewModel, vm => vm.HostDomain, v => v.HostDomainField.Text).DisposeWith(cleanUp);
                this.Bind(ViewModel, vm => vm.PersonalAccessToken, v => v.PersonalAccessTokenField.Password).DisposeWith(cleanUp);
            });
        }
    }
}
