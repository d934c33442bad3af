using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Converters
{
    /// <summary>
    /// Turns an image path (a string or a Uri) into an ImageSource; a relative path is resolved
    /// against the application's resources. Null or empty gives no image.
    /// </summary>
    public class ImageSourceStringConverter : IBindingTypeConverter
    {
        public int GetAffinityForObjects(Type fromType, Type toType)
        {
            return (fromType == typeof(string) || fromType == typeof(Uri)) && typeof(ImageSource).IsAssignableFrom(toType) ? 100 : 0;
        }

        public bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            var uri = from as Uri;
            if (from is string path && !string.IsNullOrWhiteSpace(path))
            {
                uri = new Uri(path, UriKind.RelativeOrAbsolute);
            }

            if (uri is null)
            {
                result = null;
                return true;
            }

            if (!uri.IsAbsoluteUri)
            {
                uri = new Uri("pack://application:,,,/" + uri.OriginalString.TrimStart('/'));
            }

            result = new BitmapImage(uri);
            return true;
        }
    }
}
