/*
 * Edits a constant value bound to a parameter. The constructor resolves the target type from the
 * data source's type name, converts the stored value into Value (or uses that type's default),
 * chooses an input mask for integer types, and validates. Later edits to Value pass through
 * ThrottleUserInput and are converted again. Each converted edit replaces DataSource with a new
 * constant data source and re-runs the shared static validator. When option values are supplied,
 * values pass through without type conversion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Common.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Validators;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public class ConstantValueDataSourceViewModel : DataSourceViewModelBase<ConstantValueDataSource>
    {
        /// <summary>
        /// A single validator instance is shared by every instance of this view model.
        /// </summary>
        private static readonly ConstantValueDataSourceViewModelValidator Validator = new ConstantValueDataSourceViewModelValidator();
        /// <summary>
        /// The Int64 and UInt64 masks use these fifteen-digit bounds instead of the full long and
        /// ulong ranges.
        /// </summary>
        private const long NumericMaskMax = 999999999999999L;
        private const long NumericMaskMin = -999999999999999L;
        private string _mask;
        private object _value;
        /// <summary>
        /// Choice options; when the list is non-empty, TryConvertValue returns values unchanged.
        /// </summary>
        private readonly List<SmartOption> _values = new List<SmartOption>();

        public ConstantValueDataSourceViewModel(ConstantValueDataSource dataSource, 
            IEnumerable<SmartOption> options,
            IMessageService messageService) : base(dataSource, messageService)
        {
            if (options != null)
            {
                _values.AddRange(options);
            }

            TypeName = DataSource.TypeName;
            ValueType = TypeHelper.GetUnderlyingTypeFromName(TypeName);

            // When conversion throws a cast, format or overflow error, Value falls back to
            // ValueType's default.
            Value = TryConvertValue(DataSource.Value, out var value)
                ? value
                : ValueType.GetDefaultValue();

            Mask = GetMask();

            // Skip(1) ignores the value set during construction, so only later edits rebuild the
            // data source.
            this.WhenAnyValue(x => x.Value)
                .Skip(1)
                .ThrottleUserInput()
                .Subscribe(_ => OnValueChanged());

            ValidationResult = Validator.Validate(this);
        }

        public string Mask
        {
            get => _mask;
            private set => this.RaiseAndSetIfChanged(ref _mask, value);
        }

        public string TypeName { get; set; }

        public object Value
        {
            get => _value;
            set => this.RaiseAndSetIfChanged(ref _value, value);
        }

        public IEnumerable<SmartOption> Values => _values;

        public Type ValueType { get; }

        /// <summary>
        /// Builds "{number:min-max}" from the type's range. For example, Int16 gives
        /// "{number:-32768-32767}", and UInt64 uses 0 as its lower bound. Non-integer types get an
        /// empty mask.
        /// </summary>
        private string GetMask()
        {
            var typeCode = Type.GetTypeCode(ValueType);
            switch (typeCode)
            {
                case TypeCode.Byte:
                    return $@"{{number:{byte.MinValue}-{byte.MaxValue}}}";
                case TypeCode.Int16:
                    return $"{{number:{short.MinValue}-{short.MaxValue}}}";
                case TypeCode.Int32:
                    return $"{{number:{int.MinValue}-{int.MaxValue}}}";
                case TypeCode.Int64:
                    return $"{{number:{NumericMaskMin}-{NumericMaskMax}}}";
                case TypeCode.SByte:
                    return $"{{number:{sbyte.MinValue}-{sbyte.MaxValue}}}";
                case TypeCode.UInt16:
                    return $"{{number:{ushort.MinValue}-{ushort.MaxValue}}}";
                case TypeCode.UInt32:
                    return $"{{number:{uint.MinValue}-{uint.MaxValue}}}";
                case TypeCode.UInt64:
                    return $"{{number:0-{NumericMaskMax}}}";
                default:
                    return string.Empty;
            }
        }

        private void OnValueChanged()
        {
            // On failure, the new source gets a null value. In both branches the next line then
            // overwrites the type name with this view model's TypeName.
            DataSource = TryConvertValue(Value, out var convertedValue) 
                ? new ConstantValueDataSource(convertedValue, ValueType.Name) 
                : new ConstantValueDataSource(null, null);

            DataSource.TypeName = TypeName;
            ValidationResult = Validator.Validate(this);
        }

        /// <summary>
        /// Checks run in a fixed order. Null or empty input succeeds as string.Empty, option lists
        /// pass through, and DateTime is relabelled. Only numeric types are converted. For
        /// ValueType int: "42" becomes 42, "abc" fails with a FormatException, and "99999999999"
        /// fails with an OverflowException, each failure returning false.
        /// </summary>
        private bool TryConvertValue(object value, out object result)
        {
            try
            {
                if (value == null || value.ToString().IsNullOrEmpty())
                {
                    result = string.Empty;
                    return true;
                }

                if (Values.Any())
                {
                    result = value;
                    return true;
                }

                if (value is DateTime)
                {
                    var dateTime = (DateTime)value;
                    // SpecifyKind only relabels the kind as Utc; the clock time is not shifted.
                    result = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
                    return true;
                }

                if (ValueType.IsNumericType())
                {
                    result = Convert.ChangeType(value, ValueType, System.Globalization.CultureInfo.InvariantCulture);
                    return true;
                }

                // Values for non-numeric types are kept exactly as given.
                result = value;
                return true;
            }
            catch (InvalidCastException)
            {
                result = null;
                return false;
            }
            catch (FormatException)
            {
                result = null;
                return false;
            }
            catch (OverflowException)
            {
                result = null;
                return false;
            }
        }
    }
}
