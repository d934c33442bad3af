/*
 * Declares the FluentValidation rules for the commit dialog: a Git profile must be chosen, and the
 * summary must be non-empty and must not start with whitespace, each failure with its own message.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models.Team;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public sealed class CommitChangesValidator : AbstractValidator<CommitChangesViewModel>
    {
        public CommitChangesValidator()
        {
            RuleFor(x => x.Profile)
                .NotEmpty()
                .WithMessage("You must select a Git profile.");

            RuleFor(x => x.Summary)
                .Must(x => !x.StartsWithWhiteSpace())
                .WithMessage("You must remove leadding spaces from the summary");

            RuleFor(x => x.Summary)
                .NotEmpty()
                .WithMessage("You must provide a commit summary.");
        }
    }
}
