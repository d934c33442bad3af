/*
 * Backs a dialog that creates a new Git repository from a chosen profile, destination folder and
 * repository name, with FullPath recomputed live from the last two. On save, the destination is
 * checked and, if the user agrees, created. The repository is then initialised at FullPath and the
 * optional .gitignore and README files are written. Finally the repository is opened and all files
 * are staged and committed as the initial commit. Picking a profile here also changes the team
 * service's active profile.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Validators;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public sealed class InitGitRepositoryViewModel : SaveDialogWindowBase
    {
        /// <summary>
        /// Shared by every instance; DoValidate runs it against this view model.
        /// </summary>
        private static readonly InitGitRepositoryValidator Validator = new InitGitRepositoryValidator();
        private readonly CompositeDisposable _cleanup = new CompositeDisposable();
        private readonly ReadOnlyObservableCollection<GitProfile> _profiles;
        private readonly IFileService _fileService;
        private readonly ITeamService _teamService;
        private readonly ObservableAsPropertyHelper<string> _fullPath;
        private GitProfile _profile;
        private bool _includeGitIgnore;
        private bool _includeReadme;
        private string _repositoryName;
        private string _destination;

        public InitGitRepositoryViewModel(
            IDialogService dialogService,
            IFileService fileService,
            Interfaces.IMessageService messagService,
            ITeamService teamService) : base(messagService)
        {
            _fileService = Ensure.That(fileService, nameof(fileService)).IsNotNull().Value;
            _teamService = Ensure.That(teamService, nameof(teamService)).IsNotNull().Value;
            Ensure.That(dialogService, nameof(dialogService)).IsNotNull();

            // Each change to the profile list resets Profile to the team service's active profile.
            _teamService.Profiles.Connect()
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Bind(out _profiles)
                        .Subscribe(_ => Profile = _teamService.ActiveProfile)
                        .DisposeWith(_cleanup);

            // The folder dialog opens at the current Destination; a null or empty result is
            // dropped, so Destination only changes when a folder is returned.
            Browse = ReactiveCommand.Create(() => dialogService.ShowOpenFolderDialog(Destination));
            Browse.WhereNotNullOrEmpty().BindTo(this, x => x.Destination);

            // Skip(1) drops the value current when the binding is set up, so only later selections
            // are written to ActiveProfile.
            this.WhenAnyValue(x => x.Profile)
                .Skip(1)
                .BindTo(_teamService, x => x.ActiveProfile);

            // Neither input is throttled, so a save right after typing uses the typed path.
            var repositoryName = this.WhenAnyValue(x => x.RepositoryName);
            var destination = this.WhenAnyValue(x => x.Destination);
            // WhenAnyValue emits the current values at once, so CombineLatest produces a path
            // immediately, e.g. name "ops" with no destination gives an empty FullPath.
            _fullPath = destination.CombineLatest(repositoryName, SafeBuildPath).ToProperty(this, x => x.FullPath, false, RxApp.MainThreadScheduler);
        }

        [NoChangeTracking]
        public ReactiveCommand<Unit, string> Browse { get; }

        [NoChangeTracking]
        public string FullPath => _fullPath.Value;

        public GitProfile Profile
        {
            get => _profile;
            set => this.RaiseAndSetIfChanged(ref _profile, value);
        }

        public string RepositoryName
        {
            get => _repositoryName;
            set => this.RaiseAndSetIfChanged(ref _repositoryName, value);
        }

        public string Destination
        {
            get => _destination;
            set => this.RaiseAndSetIfChanged(ref _destination, value);
        }

        [NoChangeTracking]
        public ReadOnlyObservableCollection<GitProfile> Profiles => _profiles;

        public bool IncludeGitIgnore
        {
            get => _includeGitIgnore;
            set => this.RaiseAndSetIfChanged(ref _includeGitIgnore, value);
        }

        public bool IncludeReadme
        {
            get => _includeReadme;
            set => this.RaiseAndSetIfChanged(ref _includeReadme, value);
        }

        /// <summary>
        /// Returns empty until both parts are given or when they hold characters a path cannot
        /// take; otherwise a rooted path, e.g. "C:\work" and "ops" give "C:\work\ops".
        /// </summary>
        private static string SafeBuildPath(string folder, string name)
        {
            if (folder.IsNullOrEmpty() || name.IsNullOrEmpty())
            {
                return string.Empty;
            }

            try
            {
                return Path.GetFullPath(Path.Combine(folder, name));
            }
            catch (Exception e) when (e is ArgumentException || e is NotSupportedException)
            {
                return string.Empty;
            }
        }

        private bool CheckIfDestinationExists()
        {
            if (_fileService.DirectoryExisits(Destination))
            {
                return true;
            }

            var question = $"The folder '{Destination}' does not exist. Would you like to create it?";
            // Declining leaves the file system unchanged and makes DoSave return null; any other
            // answer creates the folder.
            if (ShowYesOrNo(question) == System.Windows.MessageBoxResult.No)
            {
                return false;
            }

            _fileService.CreateDirectory(Destination);
            return true;
        }

        /// <summary>
        /// Returns null when the user declines creating the destination and true once the initial
        /// commit is made. The optional files are written before StageAll, so they are included in
        /// the Initial Commit. OpenRepository is called before Changes is used.
        /// </summary>
        protected override async Task<bool?> DoSave()
        {
            if (!CheckIfDestinationExists())
            {
                return null;
            }

            _teamService.InitRepository(FullPath);

            if (IncludeGitIgnore)
            {
                await CreateGitIgnoreFile();
            }

            if (IncludeReadme)
            {
                await CreateReadmeFile();
            }

            _teamService.OpenRepository(FullPath);
            _teamService.Changes.StageAll();
            _teamService.Changes.Commit("Initial Commit", false);
            return true;
        }

        protected override async Task<ValidationResult> DoValidate()
        {
            return await Validator.ValidateAsync(this);
        }

        private async Task CreateGitIgnoreFile()
        {
            var fullPath = Path.Combine(FullPath, ".gitignore");
            // The template is read asynchronously from the relative content URI and written
            // unchanged as .gitignore in the new repository.
            var content = await _fileService.ReadContentFileAsync(new Uri("/Runbook.gitignore", UriKind.Relative));
            _fileService.WriteAllText(fullPath, content);
        }

        private async Task CreateReadmeFile()
        {
            // The write runs on the thread pool. The content is a level-one Markdown heading, e.g.
            // name "ops" gives "# ops " followed by a newline.
            await Task.Run(() =>
            {
                var fullPath = Path.Combine(FullPath, "README.md");
                var content = "# " + RepositoryName + " " + System.Environment.NewLine;
                _fileService.WriteAllText(fullPath, content);
            });
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // _cleanup holds the profile-list subscription.
            _cleanup.Dispose();
        }
    }
}
