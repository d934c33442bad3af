/*
 * Declares a validator for graphical runbooks that registers no rules, so validating any instance
 * yields a passing result.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Resources;

namespace Evmeto.RunbookStudio.Validators
{
    public class GraphicalRunbookLicenseValidator : AbstractValidator<IGraphicalRunbook>
    {
        public GraphicalRunbookLicenseValidator()
        {
        }
    }
}
