/*
 * Turns a RunbookState into a display label for both WPF bindings through IValueConverter and
 * ReactiveUI bindings through IBindingTypeConverter. TryConvert sends ReactiveUI calls into the
 * same Convert, so both paths give the same text.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;
using Evmeto.RunbookStudio.Models;
using ReactiveUI;
using Splat;

namespace Evmeto.RunbookStudio.Converters
{
    [ExcludeFromCodeCoverage]
    public class RunbookStateToStringConverter : IValueConverter, IBindingTypeConverter, IEnableLogger
    {
        /// <summary>
        /// Returns 100 only when the source type is exactly RunbookState, whatever the target type.
        /// Returning 0 tells ReactiveUI not to pick this converter for other types.
        /// </summary>
        public int GetAffinityForObjects(Type fromType, Type toType)
        {
            return fromType == typeof(RunbookState) ? 100 : 0;
        }

        public bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            // Success is always reported, even when Convert returns null for an input that is not
            // a RunbookState.
            result = Convert(from, toType, conversionHint, CultureInfo.InvariantCulture);
            return true;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            RunbookState state;
            // A null value or a value of any other type yields null instead of throwing.
            if (value is RunbookState)
            {
                state = (RunbookState)value;
            }
            else
            {
                return null;
            }

            switch (state)
            {
                case RunbookState.Edit:
                    return "In Edit";
                case RunbookState.New:
                    return "New";
                case RunbookState.Published:
                    return "Published";
                default:
                    // Any state other than the three above shows as "Unknown".
                    return "Unknown";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
