/*
 * Maps the name of a hosted Git service to its logo image for XAML and ReactiveUI bindings.
 * TryConvert casts the input to string and asks TryGetImageUri for a resource URI, then wraps that
 * URI in a BitmapImage. Names are matched exactly and case-sensitively, so an unknown name gives
 * null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ReactiveUI;
using Splat;

namespace Evmeto.RunbookStudio.Converters
{
    public sealed class GitProfileToImageConverter : IValueConverter, IBindingTypeConverter, IEnableLogger
    {
        public int GetAffinityForObjects(Type fromType, Type toType)
        {
            // Only a string source bound to ImageSource, or to a subtype such as BitmapImage, gets
            // affinity.
            return fromType == typeof(string) && typeof(ImageSource).IsAssignableFrom(toType) ? 1 : 0;
        }

        public bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            // A null input casts to null and falls to the default case of the switch, so it ends
            // as a failed conversion.
            if (TryGetImageUri((string)from, out var imageUri))
            {
                result = new BitmapImage(imageUri);
                return true;
            }

            // We should have been able to convert - this means something has been missed
            result = null;
            return false;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The success flag is ignored because the result is already null on failure.
            TryConvert(value, targetType, parameter, out var result);
            return result;
        }

        private static bool TryGetImageUri(string value, out Uri result)
        {
            switch (value)
            {
                // Hosted and self-hosted editions of a service share one icon. The match is exact,
                // so a name with different casing, such as "github", gets no image.
                case "Azure DevOps":
                    result = new Uri("/RunbookStudio;component/Images/Light/Devops_Light_32x32.png", UriKind.Relative);
                    return true;

                case "GitHub":
                case "GitHub Enterprise":
                    result = new Uri("/RunbookStudio;component/Images/Light/Github_Light_32x32.png", UriKind.Relative);
                    return true;

                case "GitLab":
                case "GitLab Self-Managed":
                    result = new Uri("/RunbookStudio;component/Images/GitLab_32x32.png", UriKind.Relative);
                    return true;

                case "Bitbucket":
                case "Bitbucket Server":
                    result = new Uri("/RunbookStudio;component/Images/Bitbucket_32x32.png", UriKind.Relative);
                    return true;

                default:
                    result = null;
                    return false;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
