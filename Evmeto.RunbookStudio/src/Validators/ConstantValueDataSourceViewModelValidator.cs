/*
 * Checks the value of a constant data source. A missing value fails, and a value taken from an
 * option list is accepted as is. Otherwise the value must convert to its declared type under the
 * invariant culture.
 */
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using System;
using System.Linq;
using System.Management.Automation;

namespace Evmeto.RunbookStudio.Validators
{
	public class ConstantValueDataSourceViewModelValidator : AbstractValidator<ConstantValueDataSourceViewModel>
	{
		public ConstantValueDataSourceViewModelValidator()
		{
			RuleFor(x => x)
				.Custom(MustBeValidValue);
		}

		private static void MustBeValidValue(ConstantValueDataSourceViewModel viewModel, ValidationContext<ConstantValueDataSourceViewModel> context)
		{
			// A null value, or one whose text is empty, fails here, and the return skips the
			// conversion check.
			if (string.IsNullOrEmpty(viewModel.Value?.ToString()))
			{
				context.AddFailure("Value", "You must provide a value.");
				return;
			}
			// A non-empty Values list means the value needs no conversion check.
			if (viewModel.Values.Any())
			{
				return;
			}

			try
			{
				// Types matched by IsBooleanType are checked as bool.
				Type targetType = viewModel.ValueType.IsBooleanType() ? typeof(bool) : viewModel.ValueType;

				// Any value suits these types, so no conversion is tried.
				if (targetType == typeof(PSObject) || targetType == typeof(object))
				{
					return;
				}

				// The converted result is discarded; only a thrown exception marks the value
				// invalid.
				Convert.ChangeType(viewModel.Value, targetType, System.Globalization.CultureInfo.InvariantCulture);
			}
			catch (FormatException)
			{
				// Each of the three conversion failures adds this same message, naming the
				// declared type rather than bool.
				context.AddFailure("Value", $"You must provide a valid {viewModel.ValueType.Name}.");
			}
			catch (InvalidCastException)
			{
				context.AddFailure("Value", $"You must provide a valid {viewModel.ValueType.Name}.");
			}
			catch (OverflowException)
			{
				context.AddFailure("Value", $"You must provide a valid {viewModel.ValueType.Name}.");
			}
		}
	}
}
