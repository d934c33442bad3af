using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Evmeto.RunbookStudio.Models;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Converters
{
    /// <summary>
    /// Shows a RunbookType as its display name, or, bound to an image, as the type's icon.
    /// </summary>
    public class RunbookTypeConverter : IValueConverter, IBindingTypeConverter
    {
        public int GetAffinityForObjects(Type fromType, Type toType)
        {
            return fromType == typeof(RunbookType) ? 100 : 0;
        }

        public bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            result = Convert(from, toType, conversionHint, CultureInfo.InvariantCulture);
            return result != null;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is RunbookType runbookType))
            {
                return null;
            }

            return typeof(ImageSource).IsAssignableFrom(targetType) ? GetImage(runbookType) : GetName(runbookType);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private static string GetName(RunbookType runbookType)
        {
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

        /// <summary>
        /// The icon of the type from Images; PowerShell 7 shares PowerShell's and Python 3 Python 2's.
        /// </summary>
        private static ImageSource GetImage(RunbookType runbookType)
        {
            string name;
            switch (runbookType)
            {
                case RunbookType.PowerShellWorkflow:
                case RunbookType.GraphPowerShellWorkflow:
                case RunbookType.GraphPowerShell:
                    name = runbookType.ToString();
                    break;
                case RunbookType.PowerShell:
                case RunbookType.PowerShell7:
                    name = "PowerShell";
                    break;
                case RunbookType.Python2:
                case RunbookType.Python3:
                    name = "Python2";
                    break;
                default:
                    return null;
            }

            return new BitmapImage(new Uri($"pack://application:,,,/RunbookStudio;component/Images/{name}_32x32.png"));
        }
    }
}
