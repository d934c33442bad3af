/*
 * Turns a toggle switch's width into the horizontal offset of its thumb, mirrored when IsReversed
 * is set.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Evmeto.RunbookStudio.Converters
{
    public class ToggleSwitchOffsetConverter : IValueConverter
    {
        public bool IsReversed { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var width = (double)value;
            // The offset is half the width minus 10, so a width of 60 gives 20, or -20 when
            // reversed; widths of 20 or less give 0, which keeps the offset from flipping sign.
            return width > 20.0 ? IsReversed
                ? -(width / 2.0 - 10)
                : (width / 2.0 - 10)
                : 0.0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
