/*
 * Validates a tag list. Each existing tag goes through RunbookTagValidator, and a non-empty
 * NewTagName is rejected when it equals, ignoring case, a name already in Tags.
 */
using System;
using System.Linq;
using FluentValidation;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.ViewModels.Automation;

namespace Evmeto.RunbookStudio.Validators
{
    public sealed class RunbookTagsValidator : AbstractValidator<RunbookTagsViewModel>
    {
        public RunbookTagsValidator()
        {
            this.RuleForEach(x => x.Tags)
                .SetValidator(new RunbookTagValidator());

            // The rule is skipped when NewTagName is null or empty, so a blank entry raises no
            // error. 'env' is rejected if 'ENV' exists.
            this.RuleFor(x => x)
                .Must(self => !self.Tags.Any(tag => tag.Name.Equals(self.NewTagName, StringComparison.OrdinalIgnoreCase)))
                .When(x => x.NewTagName.IsNotNullOrEmpty())
                .WithName(nameof(RunbookTagsViewModel.NewTagName))
                .WithMessage(self => $"Invalid tag name. The tag name'{self.NewTagName}' is already in use. Tag names are case-insensitive.");
        }
    }
}
