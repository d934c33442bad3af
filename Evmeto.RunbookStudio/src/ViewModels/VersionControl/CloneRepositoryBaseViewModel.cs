/*
 * Holds the shared logic of the clone dialogs: a destination folder, the local clone path derived
 * from SourceUri and that folder, and the clone itself through the team service. Subclasses set
 * SourceUri, either by binding a selected remote repository through BindRepositories or by parsing
 * typed text, and they supply ValidateAsync. Clone ties these together: it recomputes the path,
 * validates, confirms or creates the destination folder, then clones and opens the new repository.
 * Remote listings come from the team service, and a failure becomes a shown error and an empty
 * list.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.Windows;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public abstract class CloneRepositoryBaseViewModel : RunbookStudioView, IRepositorySelectorViewModel
    {
        /// <summary>
        /// Static, so every clone view model of every subclass reads and writes the same folder; a
        /// folder chosen in one dialog appears in the next, and Reset clears it for all of them.
        /// </summary>
        private static string _destination;

        private readonly IDialogService _dialogService;
        private readonly IFileService _fileService;
        private readonly ITeamService _teamService;
        private string _fullPath;
        private Uri _sourceUri;

        protected CloneRepositoryBaseViewModel(
            IDialogService dialogService,
            IFileService fileService,
            IMessageService messageService,
            ITeamService teamService)
            : base(messageService)
        {
            _dialogService = Ensure.That(dialogService, nameof(dialogService)).IsNotNull().Value;
            _fileService = Ensure.That(fileService, nameof(fileService)).IsNotNull().Value;
            _teamService = Ensure.That(teamService, nameof(teamService)).IsNotNull().Value;

            Browse = ReactiveCommand.Create(OnBrowse);

            // FullPath is derived from SourceUri and Destination after throttling. Clone recomputes
            // FullPath before use, so the path it acts on reflects the shared Destination.
            this.WhenAnyValue(x => x.SourceUri, x => x.Destination)
                .ThrottleUserInput()
                .Select(_ => FormatPath())
                .BindTo(this, x => x.FullPath);
        }

        public ReactiveCommand<Unit, Unit> Browse { get; }

        public string Destination
        {
            get => _destination;
            set => this.RaiseAndSetIfChanged(ref _destination, value);
        }

        public string FullPath
        {
            get => _fullPath;
            protected set => this.RaiseAndSetIfChanged(ref _fullPath, value);
        }

        public Uri SourceUri
        {
            get => _sourceUri;
            protected set => this.RaiseAndSetIfChanged(ref _sourceUri, value);
        }

        /// <summary>
        /// Returns true only after a successful clone and open. Every other exit (invalid input, a
        /// declined folder creation or a thrown exception) returns null, so callers never receive
        /// false.
        /// </summary>
        public async Task<bool?> Clone()
        {
            EnableAllProperties();
            FullPath = FormatPath();
            
            // A null result from a subclass counts as no errors. ConfigureAwait(true) keeps the
            // rest of the method on the captured context, where the property setters and message
            // boxes run.
            ValidationResult = await ValidateAsync().ConfigureAwait(true) ?? NoErrors;

            if (!ValidationResult.IsValid)
            {
                return null;
            }

            try
            {
                // Runs inside the try, so a failure while creating the folder is shown as an error
                // rather than thrown to the caller.
                if (!CheckIfDestinationExists())
                {
                    return null;
                }

                // The using block ends the busy-cursor scope on both return and exception.
                using (ShowBusyCursor())
                {
                    // The repository is opened only after the clone task completes; a failure in
                    // either call goes to the catch below.
                    await _teamService.CloneRepository(SourceUri, FullPath);
                    _teamService.OpenRepository(FullPath);
                    return true;
                }
            }
            catch(Exception e)
            {
                ShowError(e.Message);
            }

            return null;
        }

        public void Reset()
        {
            Destination = string.Empty;
            ResetValidation();
        }

        /// <summary>
        /// Example: a URI whose path is /group/tools.git with Destination C:\src gives tools as the
        /// folder name and C:\src\tools as the result. A missing URI path or an empty Destination
        /// yields an empty string, never a partial path.
        /// </summary>
        protected string FormatPath()
        {
            var localPath = SourceUri?.LocalPath;
            if (localPath.IsNullOrEmpty() || Destination.IsNullOrEmpty())
            {
                return string.Empty;
            }

            var directory = Path.GetFileNameWithoutExtension(localPath);
            return directory is null 
                ? string.Empty 
                : Path.GetFullPath(Path.Combine(Destination, directory));
        }

        /// <summary>
        /// The service's task result is flattened into single organizations. A failure is passed to
        /// ShowError, and the sequence then completes empty, so subscribers never receive OnError.
        /// </summary>
        protected IObservable<GitHubOrganization> GetGitHubOrganizations()
        {
            return _teamService.GetGitHubOrganizations()
                .ToObservable()
                .SelectMany(x => x)
                .CatchOn(RxApp.MainThreadScheduler)
                .Catch<GitHubOrganization, Exception>(e =>
                {
                    ShowError(e.Message);
                    return Observable.Empty<GitHubOrganization>();
                });
        }

        /// <summary>
        /// Same handling as for organizations: errors are shown on the UI thread, and an empty,
        /// completed sequence is returned.
        /// </summary>
        /// <summary>
        /// Lists the host's repositories, loaded once when the dialog opens and sorted by name, and
        /// clones the selected one from its HTTPS address. Disposing the result ends both.
        /// </summary>
        protected IDisposable BindRepositories(
            GitProvider provider,
            IObservable<GitRemoteRepository> selected,
            out ReadOnlyObservableCollection<GitRemoteRepository> repositories,
            IObservable<Func<GitRemoteRepository, bool>> filter = null)
        {
            // With a filter, items the predicate rejects are dropped before sorting, and each new
            // predicate from the observable re-filters the list.
            var changes = LoadRespositories(provider).ToObservableChangeSet();
            if (filter != null)
            {
                changes = changes.Filter(filter);
            }

            // ObserveOn moves list changes to the main thread before Bind updates the collection a
            // view binds to; Subscribe starts the load. A null selection sets SourceUri to null,
            // which makes FormatPath return an empty string.
            return new CompositeDisposable(
                changes.Sort(SortExpressionComparer<GitRemoteRepository>.Ascending(x => x.Name))
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Bind(out repositories)
                    .Subscribe(),
                selected.Select(x => x?.HttpsUri).BindTo(this, x => x.SourceUri));
        }

        protected IObservable<GitRemoteRepository> LoadRespositories(GitProvider provider)
        {
            // Each repository in the service's result is emitted separately so that the change set
            // can sort and filter them; a failure is shown and then ends the list empty.
            return _teamService.GetRemoteRepositories(provider)
                .ToObservable()
                .SelectMany(x => x)
                .CatchOn(RxApp.MainThreadScheduler)
                .Catch<GitRemoteRepository, Exception>(e =>
                {
                    ShowError(e.Message);
                    return Observable.Empty<GitRemoteRepository>();
                });
        }

        /// <summary>
        /// Only an explicit No cancels; any other answer from the yes/no prompt creates the folder
        /// and continues.
        /// </summary>
        private bool CheckIfDestinationExists()
        {
            if (_fileService.DirectoryExisits(Destination))
            {
                return true;
            }

            var message = $"The folder '{Destination}' does not exist. Would you like to create it?";
            var result = ShowYesOrNo(message);
            if (result == MessageBoxResult.No)
            {
                return false;
            }

            _fileService.CreateDirectory(Destination);
            return true;
        }

        private void OnBrowse()
        {
            // A null or empty path, as from a cancelled dialog, leaves Destination unchanged.
            var path = _dialogService.ShowOpenFolderDialog(null);
            if (path.IsNotNullOrEmpty())
            {
                Destination = path;
            }
        }
    }
}
