/*
 * Checks a request to start a runbook job: every parameter goes through
 * RunbookJobParameterValidator, and a RunOn target must be selected.
 */
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.ViewModels.Automation;
using System;
using TypeValidator = System.Func<object, string>;

namespace Evmeto.RunbookStudio.Validators
{
	public sealed class StartRunbookJobValidator : AbstractValidator<StartRunbookJobViewModel>
	{
		public StartRunbookJobValidator()
		{
			RuleForEach(x => x.Parameters)
				.SetValidator(new RunbookJobParameterValidator());

			RuleFor(x => x.RunOn)
				.NotEmpty().WithMessage("You must select where to run the job.");
		}
	}
}
