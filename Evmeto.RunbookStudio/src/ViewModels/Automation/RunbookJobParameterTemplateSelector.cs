/*
 * Picks the WPF data template for a job parameter editor from the parameter's resolved .NET type.
 * DateTime gets the date editor, bool and PowerShell switch parameters get the boolean editor, and
 * every other type gets the string editor.
 */
using System.Management.Automation;
using System.Windows;
using System.Windows.Controls;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public class RunbookJobParameterTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Items that are not parameter view models get no template.
            if (!(item is RunbookJobParameterViewModel jobParameter))
            {
                return default;
            }

            if (jobParameter.ParameterType == typeof(System.DateTime))
            {
                return DateTimeValueTemplate;
            }

            if (jobParameter.ParameterType == typeof(bool) ||
                jobParameter.ParameterType == typeof(SwitchParameter))
            {
                return BoolValueTemplate;
            }

            return StringValueTemplate;
        }

        /// <summary>
        /// A template property left unset makes the selector return null for that kind of
        /// parameter.
        /// </summary>
        public DataTemplate BoolValueTemplate { get; set; }
        public DataTemplate StringValueTemplate { get; set; }

        public DataTemplate DateTimeValueTemplate { get; set; }
    }
}
