/*
 * Displays a Git profile card with avatar, name and email, and offers update and delete buttons
 * wired to the view model's commands, with every binding dropped on deactivation.
 */
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Interaction logic for GitProfileView.xaml
    /// </summary>
    public partial class GitProfileView : ReactiveUserControl<GitProfileViewModel>
    {
        public GitProfileView()
        {
            InitializeComponent();

            this.WhenActivated((CompositeDisposable cleanUp) =>
            {
                this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(cleanUp);
                // The delete button is shown only while Delete can execute and collapses
                // otherwise.
                this.WhenAnyObservable(x => x.ViewModel.Delete.CanExecute).Select(x => x ? Visibility.Visible : Visibility.Collapsed).BindTo(this, x => x.DeleteButton.Visibility).DisposeWith(cleanUp);

                // Recomputes when either value changes: ProfileName "home" with IsCurrent true
                // gives "home (Current)", and with false just "home".
                this.WhenAnyValue(x => x.ViewModel.ProfileName, x => x.ViewModel.IsCurrent, (name, isCurrent) => isCurrent ? $"{name} (Current)" : name)
                    .BindTo(this, x => x.ProfileNameText.Text).DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.Profile, v => v.Avatar.Profile).DisposeWith(cleanUp);
                this.OneWayBind(ViewModel, vm => vm.Name, v => v.NameText.Text).DisposeWith(cleanUp);
                this.OneWayBind(ViewModel, vm => vm.Email, v => v.EmailText.Text).DisposeWith(cleanUp);

                // BindCommand runs the command on click and ties the button's enabled state to its
                // CanExecute.
                this.BindCommand(ViewModel, vm => vm.Update, v => v.UpdateButton).DisposeWith(cleanUp);
                this.BindCommand(ViewModel, vm => vm.Delete, v => v.DeleteButton).DisposeWith(cleanUp);
            });
        }
    }
}
