/*
 * Turns a base64-encoded string into a WPF image for both XAML bindings through IValueConverter
 * and ReactiveUI bindings through IBindingTypeConverter. Convert hands off to TryConvert, which
 * decodes the bytes into a memory stream and builds a bitmap frame from it. Any failure yields
 * null instead of an exception. Conversion back to a string is not supported.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Evmeto.RunbookStudio.Common.Extensions;
using ReactiveUI;
using Splat;

namespace Evmeto.RunbookStudio.Converters
{
    public class Base64StringToImageConverter : IValueConverter, IBindingTypeConverter, IEnableLogger
    {
        public int GetAffinityForObjects(Type fromType, Type toType)
        {
            // Any source string gets the low affinity 1, whatever the target type; other source
            // types get 0, so ReactiveUI will not choose this converter for them.
            return fromType == typeof(string) ? 1 : 0;
        }

        public bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            var stringValue = from as string;

            if (stringValue == null || stringValue.IsNullOrEmpty())
            {
                result = null;
                return false;
            }

            // Malformed base64 throws a FormatException, and an undecodable image throws as well;
            // both are reported as a failed conversion.
            try
            {
                using (var memoryStream = new MemoryStream(System.Convert.FromBase64String(stringValue)))
                {
                    // OnLoad makes the frame read all its pixels now, so the frame stays usable
                    // after the using block disposes the stream.
                    result = BitmapFrame.Create(memoryStream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    return true;
                }
            }
            catch (Exception)
            {
                result = null;
                return false;
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return TryConvert(value, targetType, parameter, out object result) ? result : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
