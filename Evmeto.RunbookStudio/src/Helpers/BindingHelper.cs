using System.Windows;
using System.Windows.Data;

namespace Evmeto.RunbookStudio.Helpers
{
    public static class BindingHelper
    {
        /// <summary>
        /// True when the property of the element has a binding of any kind (single, multi or
        /// priority).
        /// </summary>
        public static bool HasBinding(DependencyObject element, DependencyProperty property)
        {
            return BindingOperations.GetBindingBase(element, property) != null;
        }
    }
}
