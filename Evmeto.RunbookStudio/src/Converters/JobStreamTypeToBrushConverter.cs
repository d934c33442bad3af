/*
 * Picks a brush for a JobStreamType value from the brushes assigned to the converter's properties,
 * for use in one-way WPF bindings.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Converters;

public class JobStreamTypeToBrushConverter : IValueConverter
{
    public Brush Error { get; set; }

    public Brush Warning { get; set; }

    public Brush Verbose { get; set; }

    public Brush Output { get; set; }

    public Brush Info { get; set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        JobStreamType streamType;

        if (value is JobStreamType)
        {
            streamType = (JobStreamType)value;
        }
        else
        {
            // Any input that is not a JobStreamType, null included, yields null, so the binding
            // gets no brush.
            return null;
        }

        switch (streamType)
        {
            case JobStreamType.Error:
                return Error;
            case JobStreamType.Warning:
                return Warning;
            case JobStreamType.Verbose:
                return Verbose;
            // Every stream type without its own case falls back to the Output brush.
            default:
                return Output;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return new NotImplementedException();
    }
}
