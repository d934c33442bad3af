/*
 * Fails any child whose ValidationResult is invalid; a missing (null) result counts as valid.
 */
using FluentValidation;

namespace Evmeto.RunbookStudio.Validators
{
    public class ChildValidator : AbstractValidator<IHasValidationResult>
    {
        public ChildValidator()
        {
            RuleFor(x => x.ValidationResult).Must(x => x?.IsValid ?? true);
        }
    }
}
