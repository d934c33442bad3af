/*
 * Code-behind for a version-control menu whose two buttons run the remote-hosts and profiles
 * commands, while a host control shows the model's current panel.
 */
using ReactiveUI;
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using System.Windows;

namespace Evmeto.RunbookStudio.Views.AppMenu
{
    /// <summary>
    /// Interaction logic for VersionControlMenuView.xaml
    /// </summary>
    public partial class VersionControlMenuView : ReactiveUserControl<VersionControlMenuViewModel>
    {
        public VersionControlMenuView()
        {
            InitializeComponent();

            DataContextChanged += (s, e) => ViewModel = (e.NewValue as VersionControlMenuViewModel);
            
            IsVisibleChanged += (s, e) =>
            {
                // Runs on every visibility change, both showing and hiding, so the menu always
                // reopens with Profiles checked.
                ProfilesButton.IsChecked = true;
            };
            
            // Set up outside WhenActivated, so this binding is never disposed and lasts as long as
            // the control.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext);

            this.WhenActivated(d =>
            {
                d(this.BindCommand(ViewModel, vm => vm.Authentication, v => v.RemoteHostsButton));
                d(this.BindCommand(ViewModel, vm => vm.Profiles, v => v.ProfilesButton));
                d(this.OneWayBind(ViewModel, vm => vm.CurrentPanel, v => v.OptionsHost.ViewModel));
            });
        }
    }
}
