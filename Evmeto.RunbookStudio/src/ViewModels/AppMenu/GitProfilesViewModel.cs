/*
 * Shows the team service's Git profiles as a sorted, bindable list of profile view models and
 * keeps the selection in step with the service's ActiveProfile in both directions. Profiles flow
 * from the service through a transform into a cache, then are sorted with "Default" first and
 * bound on the main thread. Each item's Delete and Update signals are merged into handlers that
 * confirm and remove, or open the edit dialog. After an add or edit, SelectWhenLoaded watches the
 * cache by profile name so the selection lands once the matching view model appears.
 */
namespace Evmeto.RunbookStudio.ViewModels.AppMenu
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Windows;
    using DynamicData;
    using DynamicData.Binding;
    using EnsureThat;
    using Evmeto.RunbookStudio.Factories;
    using Evmeto.RunbookStudio.Interfaces;
    using Evmeto.RunbookStudio.Models.Team;
    using Evmeto.RunbookStudio.Services;
    using Evmeto.RunbookStudio.VersionControl;
    using ReactiveUI;

    public sealed class GitProfilesViewModel : ReactiveObject, IGitProfilesViewModel
    {
        /// <summary>
        /// The cache is keyed by profile name, which SelectWhenLoaded uses with Watch. DisposeMany
        /// disposes a view model when its profile leaves the cache.
        /// </summary>
        private readonly IObservableCache<IGitProfileViewModel, string> _transformedCache;
        private readonly ReadOnlyObservableCollection<IGitProfileViewModel> _profiles;
        /// <summary>
        /// Holds at most one pending selection watch, because assigning a new Disposable disposes
        /// the previous one.
        /// </summary>
        private readonly SerialDisposable _autoSelector;
        private readonly CompositeDisposable _cleanUp;
        private readonly IDialogService _dialogService;
        private readonly ITeamService _teamService;
        private IGitProfileViewModel _selectedItem;

        public GitProfilesViewModel(IDialogService dialogService, IMessageService messageService, ITeamService teamService, IViewModelFactory viewModelFactory)
        {
            _autoSelector = new SerialDisposable();

            _teamService = Ensure.Any.IsNotNull(teamService, nameof(teamService));
            _dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
            Ensure.Any.IsNotNull(messageService, nameof(messageService));
            Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

            Add = ReactiveCommand.Create(OnAddProfile);

            _transformedCache = teamService.Profiles.Connect()
                .Transform(viewModelFactory.CreateGitProfileViewModel)
                .DisposeMany()
                .AsObservableCache();

            // Descending on the bool puts the profile named exactly "Default" first, and the rest
            // follow by name. For example, Beta, Default, Alpha becomes Default, Alpha, Beta. More
            // than 100 changes in one batch produce a reset instead of individual moves.
            var profilesCleanup = _transformedCache.Connect()
                    .Sort(SortExpressionComparer<IGitProfileViewModel>.Descending(x => x.ProfileName.Equals(
                                "Default",
                                StringComparison.Ordinal))
                            .ThenByAscending(x => x.ProfileName), resetThreshold: 100)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Bind(out _profiles)
                    .Subscribe();

            // MergeMany subscribes to each item's Delete and maps every signal to the item itself,
            // so OnRemoveProfile receives the view model.
            var deleteCleanup = Profiles.ToObservableChangeSet()
                .AutoRefreshOnObservable(profile => profile.Delete)
                .MergeMany(x => x.Delete.Select(_ => x))
                .Subscribe(OnRemoveProfile);

            var updateCleanup = Profiles.ToObservableChangeSet()
                .AutoRefreshOnObservable(profile => profile.Update)
                .MergeMany(x => x.Update.Select(_ => x))
                .Subscribe(OnUpdateProfile);

            // Only the last ActiveProfile change in a 100 ms window is used. If no view model
            // matches, SelectedItem becomes null.
            var listenToChanges = this.WhenAnyValue(x => x._teamService.ActiveProfile)
                .Throttle(TimeSpan.FromMilliseconds(100), RxApp.MainThreadScheduler)
                .Select(profile => Profiles.FirstOrDefault(vm => vm.Profile == profile))
                .BindTo(this, x => x.SelectedItem);

            // Skip(1) drops the value emitted on subscription, so construction does not overwrite
            // ActiveProfile with the initial null. Feeding the selection back does not loop,
            // because RaiseAndSetIfChanged ignores an unchanged item.
            this.WhenAnyValue(x => x.SelectedItem)
                .Skip(1)
                .Subscribe(x =>
                {
                    _teamService.ActiveProfile = x?.Profile;
                });

            // Everything here is released together by Dispose.
            _cleanUp = new CompositeDisposable(
                _transformedCache,
                _autoSelector,
                profilesCleanup,
                listenToChanges);
        }

        public IGitProfileViewModel SelectedItem
        {
            get => _selectedItem;
            set => this.RaiseAndSetIfChanged(ref _selectedItem, value);
        }

        public void Dispose()
        {
            _cleanUp.Dispose();
        }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Add { get; }

        public ReadOnlyObservableCollection<IGitProfileViewModel> Profiles => _profiles;

        private void OnAddProfile()
        {
            var newProfile = _dialogService.Team.ShowAddOrUpdateProfileDialog();
            if (!newProfile.HasValue)
            {
                return;
            }

            // The view model for the new profile may not exist yet, so SelectWhenLoaded waits for
            // it to appear in the cache.
            _teamService.ActiveProfile = newProfile.Value;
            SelectWhenLoaded(newProfile.Value);
        }

        private void OnUpdateProfile(IGitProfileViewModel item)
        {
            // This is checked before the dialog opens, so the selection is restored afterwards
            // only if the edited profile was the active one.
            var isSelected = item.Profile == _teamService.ActiveProfile;

            _dialogService.Team.ShowAddOrUpdateProfileDialog(item.Profile);

            if (isSelected)
            {
                SelectWhenLoaded(item.Profile);
            }
        }

        private void OnRemoveProfile(IGitProfileViewModel item)
        {
            var message = $"Do you really want to delete the '{item}' profile?";
            var result = _dialogService.ShowYesOrNo(message);
            if (result == MessageBoxResult.No)
            {
                return;
            }

            if (item.Profile == _teamService.ActiveProfile)
            {
                // The first other profile in sorted order becomes active. If the deleted profile
                // was the only one, ActiveProfile becomes null.
                var activeProfile = Profiles.FirstOrDefault(x => x != item)?.Profile;
                _teamService.ActiveProfile = activeProfile;
            }

            _teamService.Profiles.Remove(item.Profile);
        }

        private void SelectWhenLoaded(GitProfile profile)
        {
            // Watch emits the current entry for that name and any later changes to it. Each
            // emission sets SelectedItem on the main thread.
            _autoSelector.Disposable = _transformedCache.Watch(profile.ProfileName)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(change => { SelectedItem = change.Current; });
        }
    }
}
