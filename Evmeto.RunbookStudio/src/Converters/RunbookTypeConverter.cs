/*
 * A converter for RunbookType that serves both WPF bindings (IValueConverter) and ReactiveUI
 * bindings (IBindingTypeConverter). The ReactiveUI path goes through TryConvert, which calls
 * Convert with the invariant culture and passes the conversion hint as the converter parameter.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Views.AppMenu;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Converters
{
    /// <summary>
    /// Shows a RunbookType as its display name, or, bound to an image, as the type's icon (the one the recent-file list shows).
    /// </summary>
    public class RunbookTypeConverter : IValueConverter, IBindingTypeConverter
    {
        public int GetAffinityForObjects(Type fromType, Type toType)
        {
            // The score depends only on the source type, so this converter claims a RunbookType
            // binding to any target; non-image targets receive the name text.
            return fromType == typeof(RunbookType) ? 100 : 0;
        }

        public bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            result = Convert(from, toType, conversionHint, CultureInfo.InvariantCulture);
            // Success means a non-null result, so input that is not a RunbookType, or a null icon
            // from RecentFileView, reports failure.
            return result != null;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is RunbookType runbookType))
            {
                return null;
            }

            // Only targets assignable to ImageSource get the icon; string, object and every other
            // target get the display name.
            return typeof(ImageSource).IsAssignableFrom(targetType) ? RecentFileView.GetImageSource(runbookType) : GetName(runbookType);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private static string GetName(RunbookType runbookType)
        {
            // A value with no case here is shown as "Unknown".
            switch (runbookType)
            {
                case RunbookType.Script:
                    return "Script";
                case RunbookType.Graph:
                    return "Graphical";
                case RunbookType.PowerShellWorkflow:
                    return "PowerShell Workflow";
                case RunbookType.PowerShell:
                    return "PowerShell";
                case RunbookType.GraphPowerShellWorkflow:
                    return "Graphical PowerShell Workflow";
                case RunbookType.GraphPowerShell:
                    return "Graphical PowerShell";
                case RunbookType.Python2:
                    return "Python 2";
                case RunbookType.Python3:
                    return "Python 3";
                case RunbookType.PowerShell7:
                    return "PowerShell 7";
                default:
                    return "Unknown";
            }
        }
    }
}
