/*
 * Runs one shared RunbookJobParameterValidator over each item in Parameters, so failures from
 * every parameter are collected together.
 */
using FluentValidation;
using Evmeto.RunbookStudio.ViewModels.Automation;

namespace Evmeto.RunbookStudio.Validators
{
    public sealed class TestJobParametersValidator : AbstractValidator<TestJobParametersViewModel>
    {
        public TestJobParametersValidator()
        {
            RuleForEach(x => x.Parameters)
                .SetValidator(new RunbookJobParameterValidator());
        }
    }
}
