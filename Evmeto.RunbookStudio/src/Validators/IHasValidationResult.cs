/*
 * Exposes a FluentValidation result as a read-only property.
 */
using FluentValidation.Results;

namespace Evmeto.RunbookStudio.Validators
{
    public interface IHasValidationResult
    {
        ValidationResult ValidationResult { get; }
    }
}
