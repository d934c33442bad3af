/*
 * Dialog for a branch that offers two ways to publish it through the team service: pull then push,
 * or a force push. Each command sets DialogResult to true once it completes. Any exception it
 * throws goes to ShowError instead, so DialogResult stays unset.
 */
using EnsureThat;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;
using System;
using System.Reactive;
using System.Threading.Tasks;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public sealed class ForcePushViewModel : DialogWindowBase
    {
        private readonly ITeamService _teamService;
        private readonly GitBranch _branch;

        public ForcePushViewModel(IMessageService messageService, ITeamService teamService, GitBranch branch) : base(messageService)
        {
            _teamService = Ensure.Any.IsNotNull(teamService);
            _branch = Ensure.Any.IsNotNull(branch);

            BranchName = branch.CanonicalName;
            TrackedBranch = branch.TrackedBranchCanonicalName;

            Pull = ReactiveCommand.CreateFromTask(OnPullAsync);
            // Subscribing to a ReactiveCommand delivers only successful results, so the dialog
            // closes only when both the pull and the push have finished.
            Pull.Subscribe(_ => DialogResult = true);
            Pull.ThrownExceptions.Subscribe(ShowError);

            ForcePush = ReactiveCommand.CreateFromTask(async _ => await teamService.ForcePushAsync(branch));
            ForcePush.Subscribe(_ => DialogResult = true);
            ForcePush.ThrownExceptions.Subscribe(ShowError);
        }

        public string BranchName { get; }
        public string TrackedBranch { get; }
        public ReactiveCommand<Unit, Unit> Pull { get; }
        public ReactiveCommand<Unit, Unit> ForcePush { get; }

        private async Task OnPullAsync()
        {
            // The busy cursor covers both steps and is released by the using block even if either
            // call throws.
            using (ShowBusyCursor())
            {
                // Pull with the default merge strategy comes first; if it throws, the push is
                // never attempted.
                await _teamService.PullAsync(MergeStrategy.Default);
                await _teamService.PushAsync(_branch);
            }
        }

        private async Task OnForcePushAsync()
        {
            using (ShowBusyCursor())
            {
                await _teamService.ForcePushAsync(_branch);
            }
        }
    }
}
