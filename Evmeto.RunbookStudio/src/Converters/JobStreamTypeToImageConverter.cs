/*
 * Chooses an image for a job output stream type from images assigned to this converter's
 * properties; a value that is not a JobStreamType gives null.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Converters
{
    public class JobStreamTypeToImageConverter : IValueConverter
    {
        /// <summary>
        /// These images stay null until they are assigned, and an unassigned one makes Convert
        /// return null.
        /// </summary>
        public ImageSource ErrorImage { get; set; }
        public ImageSource WarningImage { get; set; }
        public ImageSource VerboseImage { get; set; }
        public ImageSource OutputImage { get; set; }
        public ImageSource InfoImage { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is JobStreamType)
            {
                var jobStreamType = (JobStreamType)value;
                switch (jobStreamType)
                {
                    case JobStreamType.Error:
                        return ErrorImage;
                    case JobStreamType.Warning:
                        return WarningImage;
                    case JobStreamType.Verbose:
                        return VerboseImage;
                    // Every stream type other than Error, Warning and Verbose gets OutputImage,
                    // and so does any value outside the named enum members.
                    default:
                        return OutputImage;
                }
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
