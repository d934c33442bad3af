using System.Windows;
using System.Windows.Controls;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using System.Linq;
using JetBrains.Annotations;

namespace Evmeto.RunbookStudio.Helpers
{
    /// <summary>
    /// Selects the editor template to use for a constant value data source.
    /// </summary>
    public class ConstantValueDataSourceTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Gets or sets the data template used for boolean types.
        /// </summary>
        [CanBeNull]
        public DataTemplate BooleanTemplate { get; set; }

        /// <summary>
        /// Gets or sets the data template used for DateTime values and types.
        /// </summary>
        [CanBeNull]
        public DataTemplate DateTimeTemplate { get; set; }

        /// <summary>
        /// Gets or sets the data template used for floating point values and types.
        /// </summary>
        [CanBeNull]
        public DataTemplate FloatTemplate { get; set; }

        /// <summary>
        /// Gets or sets the data template used for integer values and types.
        /// </summary>
        [CanBeNull]
        public DataTemplate IntegerTemplate { get; set; }

        /// <summary>
        /// Gets or sets the data template used when a list of smart option values is available.
        /// </summary>
        [CanBeNull]
        public DataTemplate SmartOptionTemplate { get; set; }

        /// <summary>
        /// Gets or sets the data template used for string values and types.
        /// </summary>
        [CanBeNull]
        public DataTemplate StringTemplate { get; set; }

        /// <summary>
        /// Gets or sets the data template used for timespan values and types.
        /// </summary>
        [CanBeNull]
        public DataTemplate TimeSpanTemplate { get; set; }

        /// <inheritdoc />
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Returns null for any other item, which leaves the choice to the WPF default template
            // lookup.
            if ( !(item is ConstantValueDataSourceViewModel vm) )
            {
                return null;
            }

            // Smart option values take priority over the value type, so a typed parameter with a
            // list of options still shows the option picker.
            if ( vm.Values.Any() )
            {
                return SmartOptionTemplate;
            }

            // DateTimeOffset shares the DateTime editor.
            if ( vm.ValueType == typeof(System.DateTime) || vm.ValueType == typeof(System.DateTimeOffset) )
            {
                return DateTimeTemplate;
            }

            // SwitchParameter is edited as a plain true/false value.
            if ( vm.ValueType == typeof(bool) || vm.ValueType == typeof(System.Management.Automation.SwitchParameter) )
            {
                return BooleanTemplate;
            }

            // The floating check comes before the integer check, so a type counted as both would
            // get the float editor.
            if ( vm.ValueType.IsFloatingType() )
            {
                return FloatTemplate;
            }

            if ( vm.ValueType.IsIntegerType() )
            {
                return IntegerTemplate;
            }

            if ( vm.ValueType == typeof(System.TimeSpan) )
            {
                return TimeSpanTemplate;
            }

            // Every type not matched above, including null-free unknown types, falls back to the
            // string editor.
            return StringTemplate;
        }
    }
}
