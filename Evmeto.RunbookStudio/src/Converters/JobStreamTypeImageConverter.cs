/*
 * Picks one of four settable images for a job stream type, so a binding can show an icon per
 * stream. The images come from its properties, which must be assigned before conversion runs, and
 * the conversion works one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Converters
{
    public class JobStreamTypeImageConverter : IValueConverter
    {
        public ImageSource ErrorImage { get; set; }
        public ImageSource OutputImage { get; set; }
        public ImageSource VerbseImage { get; set; }
        public ImageSource WarningImage { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed JobStreamType, because the cast is direct.
            var jobStreamType = (JobStreamType)value;

            switch (jobStreamType)
            {
                case JobStreamType.Error:
                    return ErrorImage;
                case JobStreamType.Warning:
                    return WarningImage;
                case JobStreamType.Verbose:
                    return VerbseImage;
                // Output and any stream type not listed above both get OutputImage.
                default:
                    return OutputImage;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only used as a one-way converter, so a reverse binding throws.
            throw new NotImplementedException();
        }
    }
}
