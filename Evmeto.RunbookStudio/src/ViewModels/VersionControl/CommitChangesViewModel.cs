/*
 * Backs a commit dialog that keeps the chosen Git profile in step with the team service and counts
 * the summary characters left against a 72-character guideline. It can also swap the summary and
 * description for those of the last commit while amending. DoValidate runs the shared validator.
 * DoSave builds one message from both fields and commits it through the team service, amending
 * when that flag is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using DynamicData.Kernel;
using EnsureThat;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public sealed class CommitChangesViewModel : SaveDialogWindowBase
    {
        /// <summary>
        /// Only feeds the remaining-characters count, and longer summaries are not rejected here,
        /// so an 80-character summary just shows -8.
        /// </summary>
        private const int MaxCommitSummaryLength = 72;
        private static readonly CommitChangesValidator Validator = new CommitChangesValidator();

        private readonly IDisposable _cleanUp;
        private readonly IDialogService _dialogService;
        private readonly ReadOnlyObservableCollection<GitProfile> _profiles;
        private readonly ObservableAsPropertyHelper<int> _summaryCharsRemaining;
        private readonly ITeamService _teamService;

        private string _description;
        private bool _isAmending;
        private GitProfile _profile;
        /// <summary>
        /// _savedSummary and _savedDescription hold the user's own text while the fields show the
        /// last commit, so it can be put back when amending is turned off.
        /// </summary>
        private string _savedDescription;
        private string _savedSummary;
        private string _summary;

        public CommitChangesViewModel(IDialogService dialogService, IMessageService messageService, ITeamService teamService)
            : base(messageService)
        {
            _dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
            _teamService = Ensure.Any.IsNotNull(teamService, nameof(teamService));

            AddProfile = ReactiveCommand.Create(OnAddProfile);

            // Read once at construction, so this flag does not follow later changes to the head.
            IsDetachedHead = _teamService.Branches.Head.IsDetached;

            var profileChanges = _teamService
                .Profiles
                .Connect()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _profiles)
                .Do(
                    _ =>
                    {
                        // Every change set from the profile list reselects the service's active
                        // profile, so the picker follows it as profiles are added or removed.
                        Profile = _teamService.ActiveProfile;
                    })
                .Subscribe();

            // Later picks of the profile become the active profile, which the commit signs with.
            var profileSelection = this.WhenAnyValue(x => x.Profile)
                .Skip(1)
                .BindTo(_teamService, x => x.ActiveProfile);

            // Skip(1) drops the value current at subscription, so OnAmend runs only when amending
            // is toggled afterwards.
            this.WhenAnyValue(x => x.IsAmending)
                .Skip(1)
                .Subscribe(_ => OnAmend());

            // A null summary counts as zero characters, so null shows 72 and "Fix build" shows 63.
            _summaryCharsRemaining = this.WhenAnyValue(x => x.Summary)
                .Select(x => MaxCommitSummaryLength - (x?.Length ?? 0))
                .ToProperty(this, x => x.SummaryCharsRemaining, false, RxApp.MainThreadScheduler);

            // These three subscriptions are disposed together when the dialog is disposed.
            _cleanUp = new CompositeDisposable(
                profileChanges,
                profileSelection,
                _summaryCharsRemaining);
        }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> AddProfile
        {
            get;
        }
        public string Description
        {
            get => _description;
            set => this.RaiseAndSetIfChanged(ref _description, value);
        }
        public bool IsAmending
        {
            get => _isAmending;
            set => this.RaiseAndSetIfChanged(ref _isAmending, value);
        }
        public bool IsDetachedHead
        {
            get;
        }
        public GitProfile Profile
        {
            get => _profile;
            set => this.RaiseAndSetIfChanged(ref _profile, value);
        }
        public IEnumerable<GitProfile> Profiles => _profiles;
        public string Summary
        {
            get => _summary;
            set => this.RaiseAndSetIfChanged(ref _summary, value);
        }
        public int SummaryCharsRemaining => _summaryCharsRemaining.Value;

        protected override void Dispose(bool disposing)
        {
            _cleanUp?.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Commits synchronously and reports true through an already completed task.
        /// </summary>
        protected override Task<bool?> DoSave()
        {
            var message = FormatCommitMessage();
            _teamService.Changes.Commit(message, IsAmending);

            return Task.FromResult((bool?)true);
        }

        protected override async Task<ValidationResult> DoValidate()
        {
            return await Validator.ValidateAsync(this);
        }

        private string FormatCommitMessage()
        {
            var builder = new StringBuilder();

            // Surrounding whitespace and every trailing period are dropped, so " Fix build.. "
            // becomes "Fix build".
            var sanitized = Summary
                .Trim()
                .TrimEnd('.');

            builder
                .AppendLine(sanitized)
                .AppendLine();

            // With a blank description the message is just the summary line followed by one empty
            // line.
            if (string.IsNullOrWhiteSpace(Description))
            {
                return builder.ToString();
            }

            builder.AppendLine(Description.Trim());
            return builder.ToString();
        }

        private void OnAddProfile()
        {
            // Passing null opens the dialog for a new profile, and a profile becomes active only
            // if the dialog returns one.
            var result = _dialogService.ShowAddOrUpdateGitProfileDialog(null);
            result.IfHasValue(profile =>
            {
                _teamService.ActiveProfile = profile;
            });
        }

        private void OnAmend()
        {
            // The typed text is saved before it is replaced. If there is no last commit, the
            // fields keep their text, but the saved copy is still taken.
            if (IsAmending)
            {
                _savedSummary = Summary;
                _savedDescription = Description;
                var lastCommit = _teamService
                    .Changes
                    .GetLastCommit()
                    .ValueOrDefault();
                if (lastCommit is null)
                {
                    return;
                }
                Summary = lastCommit.ShortMessage;
                // The summary takes the commit's short message, and the description takes the full
                // message minus its first line.
                Description = lastCommit.Message.SkipFirstLine();
            }
            else
            {
                // Turning amending off restores the text that was there when it was turned on.
                Summary = _savedSummary;
                Description = _savedDescription;
            }
        }
    }
}
