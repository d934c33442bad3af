/*
 * Picks the WPF template for a connection field by checking in a fixed order. A browser type wins
 * first, then a bool type name, then whether preset values exist. Items that are not connection
 * fields get no template.
 */
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Evmeto.RunbookStudio.Helpers
{
    public class ConnectionFieldDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate BoolTemplate { get; set; }
        public DataTemplate TextTemplate { get; set; }
        public DataTemplate TextWithValues { get; set; }
        public DataTemplate TextWithBrowser { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (!(item is ConnectionFieldViewModel field))
            {
                return null;
            }

            if (field.BrowserType != BrowserType.None)
            {
                return TextWithBrowser;
            }

            // Type.GetType needs a name it can resolve, such as System.Boolean. An unresolvable
            // name returns null and falls through to the text templates.
            if (Type.GetType(field.TypeName) == typeof(bool))
            {
                return BoolTemplate;
            }

            if (!field.Values.Any())
            {
                return TextTemplate;
            }

            return TextWithValues;
        }
    }
}
