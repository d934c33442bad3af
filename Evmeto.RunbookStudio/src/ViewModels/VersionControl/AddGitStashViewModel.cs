/*
 * Creates a git stash through the team service, then reloads the tracked documents and reports the
 * new stash's name in a status message. A message is required only when OverrideDefaultMessage is
 * set. Message is passed to the stash call as is in every case, so the flag affects validation
 * alone.
 */
using System.Threading.Tasks;
using EnsureThat;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public sealed class AddGitStashViewModel : SaveDialogWindowBase, IAddGitStashViewModel
    {
        private static readonly Validator TheValidator = new Validator();

        private readonly IDocumentManager _documentManager;
        private readonly ITeamService _teamService;
        private string _message;
        private bool _overrideDefaultMessage;

        public AddGitStashViewModel(IDocumentManager documentManager, IMessageService messagService, ITeamService teamService) : base(messagService)
        {
            _documentManager = Ensure.Any.IsNotNull(documentManager, nameof(documentManager));
            _teamService = Ensure.Any.IsNotNull(teamService, nameof(teamService));
        }

        public string Message
        {
            get => _message;
            set => this.RaiseAndSetIfChanged(ref _message, value);
        }

        public bool OverrideDefaultMessage
        {
            get => _overrideDefaultMessage;
            set => this.RaiseAndSetIfChanged(ref _overrideDefaultMessage, value);
        }

        public GitStash Stash { get; private set; }

        protected override async Task<bool?> DoSave()
        {
            // Stash must be set before the status message below, which reads its CanonicalName.
            Stash = _teamService.Stashes.Create(Message);

            // The reload is awaited before reporting success, so documents are refreshed after the
            // stash is created and before the dialog result is returned.
            await _documentManager.ReloadAllTrackedDocumentsAsync(false);
            ShowStatusMessage("Created stash " + Stash.CanonicalName);
            return true;
        }

        protected override async Task<ValidationResult> DoValidate()
        {
            return await TheValidator.ValidateAsync(this);
        }

        private class Validator : AbstractValidator<AddGitStashViewModel>
        {
            public Validator()
            {
                // When OverrideDefaultMessage is false, an empty or null Message passes validation
                // and still reaches Stashes.Create.
                RuleFor(x => x.Message).NotEmpty().When(x => x.OverrideDefaultMessage).WithMessage("You must provide a message.");
            }
        }
    }
}
