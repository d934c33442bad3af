/*
 * Picks an icon for a file by its extension and accepts either a path string or a file-system view
 * model, whose FullPath is used. TryConvert resolves the path, GetImageUri maps the extension to a
 * resource URI, and FromFilePath wraps that URI in a BitmapImage. Any other input gives null.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;
using Splat;

namespace Evmeto.RunbookStudio.Converters
{
    public sealed class FilePathToImageConverter : IValueConverter, IBindingTypeConverter, IEnableLogger
    {
        public int GetAffinityForObjects(Type fromType, Type toType)
        {
            // The affinity check compares exact types, so ReactiveUI matches only the declared
            // interface type or string and not a concrete view model class.
            if (fromType == typeof(IFileSystemInfoViewModel) || fromType == typeof(string))
            {
                return 1;
            }

            return 0;
        }

        public bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            string path;
            switch (from)
            {
                case IFileSystemInfoViewModel fileSystemInfoViewModel:
                    path = fileSystemInfoViewModel.FullPath;
                    break;

                case string pathString:
                    path = pathString;
                    break;
                default:
                    result = null;
                    return false;
            }

            // Any path, even an empty one, succeeds here; an unrecognised extension falls back to
            // the generic document icon.
            result = FromFilePath(path);
            return true;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TryConvert(value, targetType, parameter, out object returnValue);
            return returnValue;
        }

        private static BitmapImage FromFilePath(string path)
        {
            return new BitmapImage(GetImageUri(path));
        }

        private static Uri GetImageUri(string path)
        {
            // Upper-casing makes the match case-insensitive, so "script.ps1" and "SCRIPT.PS1" both
            // get the PowerShell icon. GetExtension returns null for a null path, which lands on
            // the generic icon.
            switch (Path.GetExtension(path)?.ToUpperInvariant())
            {
                case ".RUNBOOK":
                case ".GRAPHRUNBOOK":
                    // These relative pack-style URIs point at images compiled into the
                    // RunbookStudio assembly as resources.
                    return new Uri("/RunbookStudio;component/Images/GraphPowerShell_32x32.png", UriKind.Relative);

                case ".PS1":
                    return new Uri("/RunbookStudio;component/Images/PowerShell_32x32.png", UriKind.Relative);

                case ".PY":
                    return new Uri("/RunbookStudio;component/Images/Python2_32x32.png", UriKind.Relative);
                case null:
                default:
                    return new Uri("/RunbookStudio;component/Images/Document_32x32.png", UriKind.Relative);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
