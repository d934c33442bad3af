/*
 * Has no rules, so any instance gives an empty, valid result.
 */
using FluentValidation;

namespace Evmeto.RunbookStudio.Validators
{
    public sealed class DefaultValidator<T> : AbstractValidator<T>
    { }
}
