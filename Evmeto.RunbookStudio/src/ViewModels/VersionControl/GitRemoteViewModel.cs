/*
 * View model for one configured git remote node. Its children are branch view models for the
 * remote branches whose RemoteName matches this remote. A DynamicData pipeline filters them, sorts
 * them by name and binds them on the main thread, disposing each child view model when it leaves
 * the list. The icon is chosen from the stored credential profile, falling back to the URL host.
 * Commands fetch from the remote, edit it through a dialog, or remove it after confirmation. Every
 * command and subscription is added to _cleanUp, which Dispose tears down.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using EnsureThat;
using JetBrains.Annotations;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;
using FluentValidation.Validators;
using Infragistics.Controls.Menus;
using Splat;
using System.Linq;
using System.Windows;
using DynamicData;
using DynamicData.Binding;
using DynamicData.Kernel;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.ViewModels.Automation;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public sealed class GitRemoteViewModel : TreeNodeViewModel, IGitRemoteViewModel
    {
        private readonly ReadOnlyObservableCollection<ITreeNodeViewModel> _children;
        private readonly CompositeDisposable _cleanUp;
        private readonly Models.Team.GitRemote _remote;
        private readonly ITeamService _teamService;

        public GitRemoteViewModel(
            Models.Team.GitRemote remote,
            IDialogService dialogService,
            IMessageService messageService,
            ITeamService teamService,
            IViewModelFactory viewModelFactory)
            : base(Ensure.Any.IsNotNull(remote, nameof(remote)).Name, messageService)
        {
            // These two dependencies are checked but not stored. dialogService is captured by the
            // Update lambda and viewModelFactory is used by the children pipeline.
            _ = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
            _ = Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));
            _teamService = Ensure.Any.IsNotNull(teamService, nameof(teamService));
            _remote = remote;
            _cleanUp = new CompositeDisposable();

            // This must run after _remote is assigned, because GetRemoteImage reads Url, which
            // reads _remote.
            HostImage = GetRemoteImage();

            Fetch = ReactiveCommand.CreateFromTask(OnFetch).DisposeWith(_cleanUp);
            Update = ReactiveCommand.Create(() => dialogService.ShowAddOrUpdateRemoteDialog(_remote)).DisposeWith(_cleanUp);
            Remove = ReactiveCommand.Create(OnRemove).DisposeWith(_cleanUp);

            Fetch.ThrownExceptions.Subscribe(ShowError).DisposeWith(_cleanUp);
            Remove.ThrownExceptions.Subscribe(ShowError).DisposeWith(_cleanUp);

            // The children are the remote-tracking branches of this remote.
            _teamService.Branches.Remote
                .Connect(branch => branch.RemoteName == _remote.Name)
                .Transform(viewModelFactory.CreateGitBranchViewModel)
                .Sort(SortExpressionComparer<ITreeNodeViewModel>.Ascending(x => x.Name))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _children)
                .DisposeMany()
                .Subscribe()
                .DisposeWith(_cleanUp);
        }

        /// <summary>
        /// When no credentials exist for the URL, ValueOrDefault yields null. The null-conditional
        /// then sends the switch to the default branch. For example, profile "GitLab Self-Managed"
        /// gives the GitLab image, and no credentials with host github.com gives the GitHub image.
        /// </summary>
        private string GetRemoteImage()
        {
            var credentials = _teamService.GetCredentials(Url).ValueOrDefault();

            switch (credentials?.ProfileName)
            {
                case "Azure DevOps":
                    return "pack://application:,,,/RunbookStudio;component/Images/Light/Devops_Light_32x32.png";
                case "GitHub":
                case "GitHub Enterprise":
                    return "pack://application:,,,/RunbookStudio;component/Images/Light/Github_Light_32x32.png";
                case "GitLab":
                case "GitLab Self-Managed":
                    return "pack://application:,,,/RunbookStudio;component/Images/GitLab_32x32.png";
                case "Bitbucket":
                    return "pack://application:,,,/RunbookStudio;component/Images/Bitbucket_32x32.png";
                default:
                    return GetRemoteImageFromHostDomain(_remote.Url.Host);
            }
        }

        /// <summary>
        /// Matching is case-insensitive. EndsWith covers any host ending in visualstudio.com, such
        /// as myorg.visualstudio.com. Any unmatched host gets the generic Global image.
        /// </summary>
        private static string GetRemoteImageFromHostDomain(string hostDomain)
        {
            if (hostDomain.Equals("github.com", StringComparison.OrdinalIgnoreCase))
            {
                return "pack://application:,,,/RunbookStudio;component/Images/Light/Github_Light_32x32.png";
            }

            if (hostDomain.Equals("dev.azure.com", StringComparison.OrdinalIgnoreCase) || hostDomain.EndsWith("visualstudio.com", StringComparison.OrdinalIgnoreCase))
            {
                return "pack://application:,,,/RunbookStudio;component/Images/Light/Devops_Light_32x32.png";
            }

            return "pack://application:,,,/RunbookStudio;component/Images/Global_32x32.png";
        }

        /// <summary>
        /// The bound collection is updated on the main thread scheduler, so a view can bind to it
        /// directly.
        /// </summary>
        public override IEnumerable<ITreeNodeViewModel> Children => _children;

        public ReactiveCommand<Unit, Unit> Fetch { get; }
        /// <summary>
        /// The command's result is whatever the add-or-update dialog returns.
        /// </summary>
        public ReactiveCommand<Unit, bool?> Update { get; }
        public ReactiveCommand<Unit, Unit> Remove { get; }

        public Uri FetchUrl => _remote.Url;
        public Uri Url => _remote.Url;
        public string HostImage { get; }

        public override string ToString() => Name;

        /// <summary>
        /// Disposing _cleanUp ends the commands and the children pipeline. Through DisposeMany,
        /// that also disposes the child view models still in the list.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _cleanUp.Dispose();
        }

        private async Task OnFetch()
        {
            // The using block removes the busy overlay whether the fetch completes or throws.
            // Exceptions then reach ShowError through the Fetch subscription.
            using (ShowBusyOverlay($"Fetching from {Name}"))
            { 
                await _teamService.FetchAsync(_remote);
            }
        }

        private void OnRemove()
        {
            // Only Yes removes the remote. The removal is made on teamService.Remotes, the same
            // source that GitRemotesViewModel connects to for its child list.
            var answer = ShowYesOrNo("Do yo really want to remove the remote?");
            if (answer == System.Windows.MessageBoxResult.Yes)
            { 
                _teamService.Remotes.Remove(_remote);
            }
        }
    }
}
