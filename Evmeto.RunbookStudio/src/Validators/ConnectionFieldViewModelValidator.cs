/*
 * Checks a connection field view model in two steps: a required field must have a value, and any
 * value that is present must convert to the field's declared type.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using System;

namespace Evmeto.RunbookStudio.Validators
{
	public class ConnectionFieldViewModelValidator : AbstractValidator<ConnectionFieldViewModelBase>
	{
		public ConnectionFieldViewModelValidator()
		{
			RuleFor(x => x)
				.Must(x => x.HasValue)
				.When(x => x.IsRequired)
				.WithState(x => x.Name)
				.WithMessage(x => $"You must provide a value for '{x.Name}'.");

			// Both rules attach the field's Name as custom state.
			RuleFor(x => x)
				.Must(IsValueValid)
				.When(x => x.HasValue)
				.WithState(x => x.Name)
				.WithMessage(x => $"You must provide a valid {x.TypeName} value.");
		}

		private static bool IsValueValid(ConnectionFieldViewModelBase viewModel)
		{
			if (viewModel is ConnectionFieldViewModel cf)
			{
				// GetType with throwOnError false returns null for a name it cannot resolve, so an
				// unknown TypeName is checked against string instead.
				var type = Type.GetType(cf.TypeName, false) ?? typeof(string);
				return cf.Value.CanChangeTypeTo(type);
			}

			// Subtypes other than ConnectionFieldViewModel pass without a type check.
			return true;
		}
	}
}
