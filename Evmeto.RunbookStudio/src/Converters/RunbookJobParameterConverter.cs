/*
 * Normalizes runbook job parameter values that arrive as JSON text for ReactiveUI bindings,
 * whether they come as one string or as a dictionary of names to value strings. The public
 * TryConvert dispatches by input type to two private overloads. The dictionary overload runs each
 * value through the string overload and builds a new dictionary, and the string overload parses
 * the value with FromJsonString and turns it back into plain text.
 */
using System;
using System.Collections.Generic;
using Evmeto.RunbookStudio.Common.Extensions;
using ReactiveUI;
using Splat;

namespace Evmeto.RunbookStudio.Converters
{
    public class RunbookJobParameterConverter : IBindingTypeConverter, IEnableLogger
    {
        public int GetAffinityForObjects(Type fromType, Type toType)
        {
            // The target type is ignored, and any type assignable to IDictionary<string, string>
            // qualifies, so Dictionary<string, string> does too.
            if (fromType == typeof(string) || typeof(IDictionary<string, string>).IsAssignableFrom(fromType))
            {
                return 1;
            }

            return 0;
        }

        public bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            if (from is string stringValue && TryConvert(stringValue, out var convertedString))
            {
                result = convertedString;
                return true;
            }

            if (from is IDictionary<string, string> dictionaryValue && TryConvert(dictionaryValue, out var convertedDictionary))
            {
                result = convertedDictionary;
                return true;
            }

            result = null;
            return false;
        }

        private static bool TryConvert(IDictionary<string, string> from, out object result)
        {
            result = null;

            var convertedValues = new Dictionary<string, string>();
            // A single failing value stops the whole conversion and no partial dictionary is
            // returned; an empty dictionary succeeds with an empty result.
            foreach (var kvp in from)
            {
                // Try parsing the JSON
                if (TryConvert(kvp.Value, out var convertedValue) == false)
                {
                    return false;
                }

                convertedValues[kvp.Key] = convertedValue;
            }

            result = convertedValues;
            return true;
        }

        private static bool TryConvert(string from, out string result)
        {
            // Null is the only string this overload refuses.
            if (from == null)
            {
                result = from;
                return false;
            }

            // Try parsing the JSON
            var parsedValue = from.FromJsonString();
            // The parsed value decides the text: null becomes an empty string, a DateTime becomes
            // round-trip text, and anything else uses its ToString.
            switch (parsedValue)
            {
                case null:
                    result = string.Empty;
                    break;
                case DateTime dateTime:
                    // We have to re-serialize datetimes as a string, because passing DateTime values to a HashtableVariable seems to use the current Locale's datetime format
                    result = dateTime.ToString("O");
                    break;
                default:
                    result = parsedValue.ToString();
                    break;
            }

            return true;
        }
    }
}
