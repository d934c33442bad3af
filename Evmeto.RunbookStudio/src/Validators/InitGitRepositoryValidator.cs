/*
 * Checks the form for initialising a Git repository before saving. A team profile must be
 * selected, and a repository name and a destination folder must be given. Each rule is
 * independent, so all missing fields are reported together.
 */
using FluentValidation;
using FluentValidation.Validators;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.ViewModels.VersionControl;

namespace Evmeto.RunbookStudio.Validators
{
    /// <summary>
    /// Validates the <see cref="InitGitRepositoryViewModel"/> view model before saving.
    /// </summary>
    public class InitGitRepositoryValidator : AbstractValidator<InitGitRepositoryViewModel>
    {
        public InitGitRepositoryValidator()
        {
            // NotNull is used here, so any non-null profile object passes this rule.
            RuleFor(x => x.Profile)
                .NotNull()
                .WithMessage("You must select a team profile.");

            RuleFor(x => x.RepositoryName)
                .NotEmpty()
                .WithMessage("You must specify a repository name.");

            RuleFor(x => x.Destination)
                .NotEmpty()
                .WithMessage("You must specify a folder.");
        }
    }
}
