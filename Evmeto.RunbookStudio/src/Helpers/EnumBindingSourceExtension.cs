/*
 * XAML markup extension that supplies the values of an enum type as an array, for example as an
 * items source. EnumType accepts an enum or nullable enum type and rejects any other type as soon
 * as it is set. ProvideValue then builds the array and throws if EnumType was never set.
 */
using System;
using System.Windows.Markup;

namespace Evmeto.RunbookStudio.Helpers
{
    public class EnumBindingSourceExtension : MarkupExtension
    {
        private Type _enumType;

        public Type EnumType
        {
            get => _enumType;
            set
            {
                if (value == _enumType) return;

                if (value != null)
                {
                    var enumType = Nullable.GetUnderlyingType(value) ?? value;

                    if (!enumType.IsEnum) throw new ArgumentException("Type must be for an Enum.");
                }

                _enumType = value;
            }
        }

        public EnumBindingSourceExtension()
        {
        }


        public EnumBindingSourceExtension(Type enumType)
        {
            EnumType = enumType;
        }


        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (null == _enumType)
                throw new InvalidOperationException("The EnumType must be specified.");

            var actualEnumType = Nullable.GetUnderlyingType(_enumType) ?? _enumType;
            var enumValues = Enum.GetValues(actualEnumType);

            if (actualEnumType == _enumType)
                return enumValues;

            // For a nullable enum the array is one element longer and the values start at index 1,
            // so index 0 is an extra leading entry that holds the enum's default value.
            var tempArray = Array.CreateInstance(actualEnumType, enumValues.Length + 1);
            enumValues.CopyTo(tempArray, 1);
            return tempArray;
        }
    }
}
