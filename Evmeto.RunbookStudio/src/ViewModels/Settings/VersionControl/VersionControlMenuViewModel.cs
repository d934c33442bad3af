/*
 * Switches the version-control settings menu between a Git profiles panel and a Git host
 * authentication panel. Both panels are created once through the factory and reused, the commands
 * only swap which one CurrentPanel holds, and the profiles panel is shown first. Disposing the
 * menu disposes both panels.
 */
using System;
using System.Reactive.Disposables;
using EnsureThat;
using ReactiveUI;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu
{
    public sealed class VersionControlMenuViewModel
        : ReactiveObject,
            ITeamMenuViewModel,
            IDisposable
    {
        private readonly CompositeDisposable _cleanUp;
        private object _currentPanel;

        public VersionControlMenuViewModel(
            IDialogService dialogService,
            ITeamService teamService,
            IViewModelFactory viewModelFactory)
        {
            EnsureArg.IsNotNull(teamService, nameof(teamService));
            EnsureArg.IsNotNull(dialogService, nameof(dialogService));
            EnsureThat.Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

            // Both panels live as long as the menu, so switching back shows the same instance with
            // its state kept.
            var profiles = viewModelFactory.CreateGitProfilesViewModel();
            var authentication = viewModelFactory.CreateGitHostProfilesViewModel();

            CurrentPanel = profiles;

            Profiles = ReactiveCommand.Create(() =>
            {
                CurrentPanel = profiles;
            });

            Authentication = ReactiveCommand.Create(() =>
            {
                CurrentPanel = authentication;
            });

            _cleanUp = new CompositeDisposable(profiles, authentication);
        }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Authentication { get; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Profiles { get; }

        /// <summary>
        /// Re-selecting the panel already shown raises no change notification, since
        /// RaiseAndSetIfChanged compares values first.
        /// </summary>
        public object CurrentPanel
        {
            get => _currentPanel;
            private set => this.RaiseAndSetIfChanged(ref _currentPanel, value);
        }

        public void Dispose()
        {
            _cleanUp.Dispose();
        }
    }
}
