/*
 * Adds a Validate method returning a FluentValidation result on top of the read-only result.
 */
using FluentValidation.Results;

namespace Evmeto.RunbookStudio.Validators
{
    public interface ISupportsValidation : IHasValidationResult
    {
        ValidationResult Validate();
    }
}
