/*
 * Checks the Git profile form before saving. Profile name, email and name must be present, and a
 * non-empty email must also pass the ASP.NET Core–compatible format check. When a new profile is
 * being added, its name must not already resolve through the view model's Lookup.
 */
using FluentValidation;
using FluentValidation.Validators;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.ViewModels.VersionControl;

namespace Evmeto.RunbookStudio.Validators
{
    /// <summary>
    /// Validates the <see cref="AddOrUpdateGitProfileViewModel"/> view model before saving.
    /// </summary>
    public sealed class AddOrUpdateGitProfileValidator : AbstractValidator<AddOrUpdateGitProfileViewModel>
    {
        public AddOrUpdateGitProfileValidator()
        {
            RuleFor(x => x.ProfileName)
                .NotEmpty()
                .WithMessage("You must provide a profile name.");
            
            RuleFor(x => x.Email)
                .NotEmpty()
                .WithMessage("You muse provide a valid email.");

            // Running only on a non-empty email means an empty one reports just the NotEmpty
            // message above, not a second format error.
            RuleFor(x => x.Email)
                .EmailAddress(EmailValidationMode.AspNetCoreCompatible)
                .When(x => x.Email.IsNotNullOrEmpty());

            RuleFor(x => x.Name)
                .NotEmpty()
                .WithMessage("You must provide a valid name.");

            // This applies only when adding, that is when Profile is null and a name is typed. The
            // error is reported under ProfileName, so it appears on that field.
            RuleFor(x => x)
                .Must(vm => !vm.Lookup(vm.ProfileName).HasValue)
                .When(x => x.Profile == null && x.ProfileName.IsNotNullOrEmpty())
                .WithMessage("You must provide a unique profile name.")
                .OverridePropertyName("ProfileName");
        }
    }
}
