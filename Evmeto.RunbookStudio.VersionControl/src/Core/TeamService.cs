/*
 * Acts as the single entry point for git work in the team feature. Most operations take the
 * current active repository and hand it to one shared git client. The branch, change, remote,
 * stash, file and tag services are built around that same client and this instance. The
 * constructor wires reactive subscriptions that clear the active repository when it leaves the
 * stored list, and that write the active repository path and profile name back to settings.
 * InitializeAsync then restores both from settings. Credentials for remote work are found by
 * matching a remote's host name against the stored host profiles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using DynamicData.Kernel;
using EnsureThat;
using LibGit2Sharp;
using Newtonsoft.Json;
using ReactiveUI;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Services.Core;
using System.IO;

namespace Evmeto.RunbookStudio.VersionControl.Core
{
    public class TeamService : ServiceBase, ITeamService
    {
        /// <summary>
        /// The sub-services receive this instance and the shared _gitClient, so the operations they
        /// run go through the same client.
        /// </summary>
        private readonly GitBranchService _branchService;
        private readonly GitChangeService _changeService;
        /// <summary>
        /// Holds the repository-list subscription plus the disposable services listed in the
        /// constructor; everything in it is released together in Dispose.
        /// </summary>
        private readonly CompositeDisposable _cleanUp;
        private readonly IObjectDatabase _database;
        private readonly IFileService _fileService;
        private readonly IGitClient _gitClient;
        private readonly GitFileService _gitFileService;
        private readonly GitProfilesService _profileService;
        private readonly GitRemoteService _remoteService;
        private readonly GitRepositoryService _repositoryService;
        private readonly ITeamSettings _settings;
        private readonly GitStashService _stashService;
        private readonly GitTagsService _tagService;
        /// <summary>
        /// Backs ActiveProfile. CherryPick, Merge, Revert and PullAsync throw when it is null.
        /// </summary>
        private GitProfile _activeProfile;

        /// <summary>
        /// Backs ActiveRepository; null means no repository is open, and most methods pass it to
        /// the git client without checking it.
        /// </summary>
        private GitRepository _activeRepsitory;

        public TeamService(IObjectDatabase database, IFileService fileService, IMessageService messageService, ITeamSettings settings)
            : base(messageService)
        {
            _fileService = EnsureArg.IsNotNull(fileService, nameof(fileService));
            _database = EnsureArg.IsNotNull(database, nameof(database));
            _settings = EnsureArg.IsNotNull(settings, nameof(settings));

            // The client is created before the services that take it as a constructor argument.
            _gitClient = new GitClient(_fileService);
            _branchService = new GitBranchService(this, _gitClient);
            _changeService = new GitChangeService(this, _gitClient);
            _repositoryService = new GitRepositoryService(database, fileService);
            _profileService = new GitProfilesService(database);
            _remoteService = new GitRemoteService(this, _gitClient);
            _stashService = new GitStashService(this, _gitClient);
            _gitFileService = new GitFileService(this, _fileService, _gitClient);
            _tagService = new GitTagsService(this, _gitClient);

            // Whenever the stored repository set changes and the active repository is no longer in
            // it, the active repository is cleared. That in turn triggers the settings
            // subscription below, which saves an empty path.
            var repoClearer = _repositoryService.AllRepositories
                                        .Connect()
                                        .ToCollection()
                                        .Subscribe(repos =>
                                                   {
                                                       if (!repos.Contains(ActiveRepository))
                                                       {
                                                           ActiveRepository = null;
                                                       }
                                                   });

            // WhenAnyValue emits the current value as soon as it is subscribed; Skip(1) drops that
            // first emission so the null held at construction does not overwrite the saved setting
            // before InitializeAsync reads it.
            this.WhenAnyValue(x => x.ActiveRepository)
                .Skip(1)
                .Select(x => x?.Path ?? string.Empty)
                .Subscribe(x => settings.ActiveTeamRepository = x);

            // Each profile change is pushed into the change service and saved by name; a null
            // profile saves a null name.
            this.WhenAnyValue(x => x.ActiveProfile)
                .Skip(1)
                .Subscribe(x =>
                           {
                               _changeService.Profile = x;
                               settings.ActiveTeamProfile = x?.ProfileName;
                           });

            _cleanUp = new CompositeDisposable(repoClearer,
                                               _branchService,
                                               _changeService,
                                               _repositoryService,
                                               _profileService,
                                               _tagService,
                                               _gitClient);
        }

        public GitProfile ActiveProfile
        {
            get => _activeProfile;
            set => this.RaiseAndSetIfChanged(ref _activeProfile, value);
        }

        public GitRepository ActiveRepository
        {
            get => _activeRepsitory;
            // The private setter means callers change the active repository only through
            // OpenRepository, CloseRepository or the removal subscription.
            private set => this.RaiseAndSetIfChanged(ref _activeRepsitory, value);
        }

        /// <summary>
        /// Builds the client for the provider, lets it connect, and stores the profile it returns.
        /// GetCredentials(GitProvider) later finds that profile by its ProfileName.
        /// </summary>
        public async Task<GitHostProfile> AuthenticateProvider(GitProvider provider, GitHostProfile profile)
        {
            Ensure.Any.IsNotNull(profile, nameof(profile));

            var client = GetGitProviderClient(provider, profile);
            var gitProfile = await client.Connect();
            _database.StoreObject(gitProfile);
            return gitProfile;
        }

        public IGitBranchService Branches => _branchService;
        public IGitChangeService Changes => _changeService;

        public GitBranch Checkout(GitCommit commit)
        {
            return _gitClient.Checkout(ActiveRepository, commit);
        }

        public GitCherryPickResult CherryPick(GitCommit commit)
        {
            // A profile is required, so the operation fails before the git client is called when
            // no profile is active.
            var profile = ActiveProfile ?? throw TeamExceptionFactory.NullProfileException();
            return _gitClient.CherryPick(ActiveRepository, profile, commit);
        }

        public async Task CloneRepository(Uri sourceUri, string destination)
        {
            // Credentials are looked up and the clone runs on a thread-pool thread. With no
            // matching host profile, the default value is passed as the profile.
            var repo = await Task.Run(() =>
                                      {
                                          var profile = GetCredentials(sourceUri).ValueOrDefault();
                                          return _gitClient.Clone(sourceUri, destination, profile);
                                      });

            // The cloned repository is registered but not opened; ActiveRepository is left
            // unchanged.
            Repository.AddOrUpdate(repo);
        }

        public void CloseRepository()
        {
            ActiveRepository = null;
        }

        public async Task FetchAsync(GitRemote remote)
        {
            // Credentials come from the remote's URL host, so a remote with no matching profile is
            // fetched with the default value.
            var profile = GetCredentials(remote).ValueOrDefault();
            await Task.Run(() => _gitClient.Fetch(ActiveRepository, remote, profile));
        }

        public IGitFileService Files => _gitFileService;

        public async Task ForcePushAsync(GitBranch branch)
        {
            Ensure.Any.IsNotNull(branch, nameof(branch));

            var remoteName = branch.RemoteName;
            // The branch's RemoteName must name a known remote, otherwise a remote-not-found
            // exception is raised before any push work.
            var remote = Remotes.Lookup(remoteName).ValueOrThrow(() => throw TeamExceptionFactory.RemoteNotFoundException(remoteName));
            var profile = GetCredentials(remote).ValueOrDefault();
            await Task.Run(() => _gitClient.ForcePush(ActiveRepository, branch, profile));
        }

        public string GetBlobContentText(string blobId)
        {
            return _gitClient.GetBlobContentText(ActiveRepository, blobId);
        }

        public IList<GitChangeEntry> GetChangesForCommit(GitCommit commit)
        {
            return _gitClient.GetChangesForCommit(ActiveRepository, commit);
        }

        public Optional<GitCommit> GetCommit(string commitId)
        {
            return _gitClient.GetCommit(ActiveRepository, commitId);
        }

        public GitConflict GetConflict(string path)
        {
            return _gitClient.GetConflict(ActiveRepository, path);
        }

        public Optional<GitHostProfile> GetCredentials(GitProvider hostingProvider)
        {
            // The provider's description is compared case-sensitively with ProfileName, so stored
            // profile names must match the descriptions exactly.
            var name = hostingProvider.GetDescription();
            return _database.FindFirstOrDefault<GitHostProfile>(x => x.ProfileName.Equals(name, StringComparison.Ordinal));
        }

        public Optional<GitHostProfile> GetCredentials(Uri uri)
        {
            Ensure.Any.IsNotNull(uri, nameof(uri));

            // Host names are compared without regard to case. Profiles are sorted by name in
            // descending order, so when two profiles share a host the later name wins; for example
            // "GitHub Enterprise" is tried before "GitHub".
            var repoHost = GetHostName(uri);
            var credentials = from profile in _database.FindAll<GitHostProfile>()
                              orderby profile.ProfileName descending
                              let profileUri = new UriBuilder(profile.HostDomain).Uri
                              let profileHost = GetHostName(profileUri)
                              where repoHost.Equals(profileHost, StringComparison.OrdinalIgnoreCase)
                              select profile;

            return credentials.FirstOrDefault();
        }

        public Optional<GitHostProfile> GetCredentials(GitRemote remote)
        {
            Ensure.Any.IsNotNull(remote, nameof(remote));
            return GetCredentials(remote.Url);
        }

        public Optional<GitHostProfile> GetCredentials(GitBranch branch)
        {
            Ensure.Any.IsNotNull(branch, nameof(branch));

            // Only branches with a known remote resolve here, which makes PullAsync depend on the
            // head branch having one.
            var remoteName = branch.RemoteName;
            var remote = Remotes.Lookup(remoteName).ValueOrThrow(() => throw TeamExceptionFactory.RemoteNotFoundException(remoteName));
            return GetCredentials(remote.Url);
        }

        public string GetFullPath(string relativePath)
        {
            Ensure.Any.IsNotNull(relativePath, nameof(relativePath));
            // Forward slashes become backslashes before joining: "docs/a.md" under the repository
            // path becomes "docs\a.md".
            var normalised = relativePath.Replace("/", "\\");
            return Path.Combine(ActiveRepository.Path, normalised);
        }

        public async Task<IList<GitHubOrganization>> GetGitHubOrganizations()
        {
            // Organizations come only from the GitHub Enterprise profile; without one, an
            // authentication-not-found exception is raised.
            var profile = GetCredentials(GitProvider.GitHubEnterprise)
                         .ValueOrThrow(() => throw TeamExceptionFactory.AuthenticationNotFoundException("GitHub Enterprise"));
            var github = new GitHubClient(profile);
            return await github.GetOrganizationsForUser();
        }

        public GitBranch GetMergeHead()
        {
            return _gitClient.GetMergeHead(ActiveRepository);
        }

        public async Task<IList<GitRemoteRepository>> GetRemoteRepositories(GitProvider provider)
        {
            // A provider with no stored profile raises a not-authenticated exception instead of
            // calling the host.
            var profile = GetCredentials(provider)
                         .ValueOrThrow(() => TeamExceptionFactory.ProviderNotAuthenticatedException(provider));

            var client = GetGitProviderClient(provider, profile);
            return await client.GetAllRepositories();
        }

        public async Task InitializeAsync()
        {
            // Repositories are loaded first so that OpenRepository can find the stored entry for
            // the saved path.
            await _repositoryService.InitializeAsync();

            var profileName = _settings.ActiveTeamProfile;
            // An empty setting selects the default profile. A saved name that no longer exists
            // gives a null profile.
            ActiveProfile = profileName.IsNullOrEmpty()
                                ? _profileService.DefaultProfile
                                : _profileService.Lookup(profileName).ValueOrDefault();

            var repositoryPath = _settings.ActiveTeamRepository;
            // The saved repository is reopened only when the path is set and the directory still
            // exists; OpenRepository can still throw if it is not a git repository.
            if (repositoryPath.IsNotNullOrEmpty() && _fileService.DirectoryExisits(repositoryPath))
            {
                OpenRepository(repositoryPath);
            }
        }

        public GitRepository InitRepository(string path)
        {
            // The new repository is registered but not made active.
            var repo = _gitClient.Init(path);
            Repository.AddOrUpdate(repo);
            return repo;
        }

        public IList<GitBranch> ListBranchesContainingCommit(GitCommit commit)
        {
            return _gitClient.ListBranchesContainingCommit(ActiveRepository, commit);
        }

        public IList<GitCommit> ListCommits(GitBranch branch)
        {
            return _gitClient.ListCommits(ActiveRepository, branch);
        }

        public IList<GitCommit> ListCommits()
        {
            return _gitClient.ListCommits(ActiveRepository);
        }

        public GitMergeStatus Merge(GitBranch branch)
        {
            var profile = ActiveProfile ?? throw TeamExceptionFactory.NullProfileException();

            return _gitClient.Merge(ActiveRepository, profile, branch);
        }

        public void OpenRepository(string path)
        {
            try
            {
                // Constructing a LibGit2Sharp repository checks that the path is a git repository,
                // and the instance is disposed straight away. Any failure is wrapped in an
                // open-repository exception.
                using (new LibGit2Sharp.Repository(path))
                {
                    // An already stored entry is reused; otherwise a new one is named after the
                    // last segment of the path.
                    var repository = _repositoryService
                                    .Lookup(path)
                                    .ValueOr(() => new GitRepository(Path.GetFileName(path), path));

                    // The timestamp is updated and the entry stored again before it becomes
                    // active, so the stored list already contains it when the removal subscription
                    // runs.
                    repository.LastOpened = DateTimeOffset.UtcNow;
                    Repository.AddOrUpdate(repository);
                    ActiveRepository = repository;
                }
            }
            catch (Exception ex)
            {
                throw TeamExceptionFactory.OpenRepositoryException(ex);
            }
        }

        /// <summary>
        /// Unlike the path overload, the given instance is used as is, without a lookup in the
        /// stored repositories.
        /// </summary>
        public void OpenRepository(GitRepository repository)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));

            try
            {
                using (new LibGit2Sharp.Repository(repository.Path))
                {
                    repository.LastOpened = DateTimeOffset.UtcNow;
                    Repository.AddOrUpdate(repository);
                    ActiveRepository = repository;
                }
            }
            catch (Exception ex)
            {
                throw TeamExceptionFactory.OpenRepositoryException(ex);
            }
        }

        public IGitProfileService Profiles => _profileService;

        public async Task<MergeResult> PullAsync(MergeStrategy mergeStrategy = MergeStrategy.Default)
        {
            // The head branch supplies the remote for credentials. The profile check comes first,
            // so a missing profile is reported before a missing remote.
            var currentBranch = Branches.Head;
            var profile = ActiveProfile ?? throw TeamExceptionFactory.NullProfileException();
            var credentials = GetCredentials(currentBranch).ValueOrDefault();

            return await Task.Run(() => _gitClient.Pull(ActiveRepository, profile, mergeStrategy, credentials));
        }

        public async Task PushAsync(GitBranch branch)
        {
            Ensure.Any.IsNotNull(branch, nameof(branch));

            var remoteName = branch.RemoteName;
            // As in ForcePushAsync, the branch's remote must exist before credentials are
            // resolved.
            var remote = Remotes.Lookup(remoteName).ValueOrThrow(() => throw TeamExceptionFactory.RemoteNotFoundException(remoteName));
            var credentials = GetCredentials(remote).ValueOrDefault();
            await Task.Run(() => _gitClient.Push(ActiveRepository, branch, credentials));
        }

        public string ReadFileContent(GitCommit commit, string path)
        {
            // The commit is validated here, and only its Id reaches the git client.
            Ensure.Any.IsNotNull(commit, nameof(commit));
            return _gitClient.ReadFileContent(ActiveRepository, commit.Id, path);
        }

        public IGitRemoteService Remotes => _remoteService;

        public void RemoveFile(string filePath)
        {
            _gitClient.RemoveFile(ActiveRepository, filePath);
        }

        public void RemoveGitAuthentication(GitProvider provider)
        {
            // Nothing happens when no profile is stored under the provider's description.
            var profile = GetCredentials(provider);
            if (profile.HasValue)
            {
                _database.RemoveObject(profile.Value);
            }
        }

        public IGitRepositoryService Repository => _repositoryService;

        public void Reset(ResetMode resetMode)
        {
            _gitClient.Reset(ActiveRepository, resetMode);
        }

        public GitCommit Revert(GitCommit commit)
        {
            var profile = ActiveProfile ?? throw TeamExceptionFactory.NullProfileException();

            return _gitClient.Revert(ActiveRepository, profile, commit);
        }

        public GitCommit Revert(GitBranch branch)
        {
            var profile = ActiveProfile ?? throw TeamExceptionFactory.NullProfileException();

            return _gitClient.Revert(ActiveRepository, profile, branch);
        }

        public void SetGitAuthentication(GitHostProfile profile)
        {
            Ensure.Any.IsNotNull(profile, nameof(profile));
            // The profile is stored directly; GetCredentials finds it later by name or by host.
            _database.StoreObject(profile);
        }

        public IGitStashService Stashes => _stashService;

        public IGitTagsService Tags => _tagService;

        protected override void Dispose(bool disposing)
        {
            // The composite is disposed whatever the value of disposing, before the base class
            // cleanup.
            _cleanUp.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Chooses a host client from the profile's name; names outside the listed ones raise a
        /// provider-not-supported exception.
        /// </summary>
        private static IGitHostClient GetGitHostClient(GitHostProfile profile)
        {
            return profile.ProfileName switch
            {
                "Azure DevOps" => new AzureDevopsClient(profile),
                "GitHub" => new GitHubClient(profile),
                "GitHub Enterprise" => new GitHubClient(profile),
                "GitLab" => new GitLabClient(profile),
                "GitLab Self-Managed" => new GitLabClient(profile),
                _ => throw TeamExceptionFactory.ProviderNotSupportedException(profile.ProfileName),
            };
        }

        /// <summary>
        /// Maps each listed provider to its client; any other value raises a provider-not-supported
        /// exception that reports the profile name, not the provider.
        /// </summary>
        private static IGitHostClient GetGitProviderClient(GitProvider provider, GitHostProfile profile)
        {
            return provider switch
            {
                GitProvider.AzureDevOps => new AzureDevopsClient(profile),
                GitProvider.Bitbucket => new BitBucketClient(profile),
                GitProvider.BitbucketServer => new BitBucketClient(profile),
                GitProvider.GitHub => new GitHubClient(profile),
                GitProvider.GitHubEnterprise => new GitHubClient(profile),
                GitProvider.GitLab => new GitLabClient(profile),
                GitProvider.GitLabSelfManaged => new GitLabClient(profile),
                _ => throw TeamExceptionFactory.ProviderNotSupportedException(profile.ProfileName),
            };
        }

        /// <summary>
        /// Takes the unescaped host component and trims any trailing forward or back slashes, so
        /// hosts from repository URLs and from profiles compare on equal terms.
        /// </summary>
        internal static string GetHostName(Uri value) => value.GetComponents(UriComponents.Host, UriFormat.Unescaped).TrimEnd("/\\".ToCharArray());
    }
}
