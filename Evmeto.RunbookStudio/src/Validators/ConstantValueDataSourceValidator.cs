/*
 * Checks that a constant data source holds a value convertible to its declared type, and reports
 * any problem as one failure on Value.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Common.Helpers;
using Evmeto.RunbookStudio.Models;
using System;
using System.Globalization;

namespace Evmeto.RunbookStudio.Validators
{
    public class ConstantValueDataSourceValidator : AbstractValidator<ConstantValueDataSource>
    {
        public ConstantValueDataSourceValidator()
        {
            RuleFor(x => x)
                .Custom(MustBeValidValue);
        }

        private static void MustBeValidValue(ConstantValueDataSource dataSource, ValidationContext<ConstantValueDataSource> context)
        {
            // A null Value and one whose text is empty both fail here. Returning early avoids also
            // reporting a conversion error.
            if (string.IsNullOrEmpty(dataSource.Value?.ToString()))
            {
                context.AddFailure("Value", "You must provide a value.");
                return;
            }

            Type valueType = TypeHelper.GetUnderlyingTypeFromName(dataSource.TypeName);

            try
            {
                // Types that the IsBooleanType extension accepts are tested as bool, while the
                // error message still names the declared type.
                Type coerceToType = valueType.IsBooleanType() ? typeof(bool) : valueType;

                // PSObject and object take any value, so no conversion is attempted.
                if (coerceToType == typeof(System.Management.Automation.PSObject) || coerceToType == typeof(object))
                {
                    return;
                }

                // The converted result is discarded and only the exception matters. For Int32,
                // "abc" raises FormatException, and for Byte, "300" raises OverflowException.
                Convert.ChangeType(dataSource.Value, coerceToType, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                context.AddFailure("Value", "You must provide a valid " + valueType.Name + ".");
            }
            catch (InvalidCastException)
            {
                context.AddFailure("Value", "You must provide a valid " + valueType.Name + ".");
            }
            catch (OverflowException)
            {
                context.AddFailure("Value", "You must provide a valid " + valueType.Name + ".");
            }
        }
    }
}
