/*
 * Validates a single tag. Its name and value must be non-empty, and its name must not equal,
 * ignoring case, the name of any other tag in the shared AllTags list.
 */
using System;
using System.Linq;
using FluentValidation;
using Evmeto.RunbookStudio.ViewModels.Automation;

namespace Evmeto.RunbookStudio.Validators
{
    public sealed class RunbookTagValidator : AbstractValidator<RunbookTagViewModel>
    {
        public RunbookTagValidator()
        {
            this.RuleFor(x => x.Name)
                .NotEmpty()
                .WithMessage("You must provide a name for the tag.");

            this.RuleFor(x => x.Value)
                .NotEmpty()
                .WithMessage("You must provide a value for the tag.");

            // The tag itself is skipped so it never clashes with its own name. WithName changes
            // only the name shown for this rule.
            this.RuleFor(x => x)
                .Must(self => !self.AllTags.Where(tag => self != tag).Any(tag => tag.Name.Equals(self.Name, StringComparison.OrdinalIgnoreCase)))
                .WithName(nameof(RunbookTagViewModel.Name))
                .WithMessage(self => $"Invalid tag name. The tag name'{self.Name}' is already in use. Tag names are case-insensitive.");
        }
    }
}
