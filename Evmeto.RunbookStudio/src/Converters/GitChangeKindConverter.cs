using System;
using System.Windows.Media;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Converters
{
    /// <summary>
    /// Shows a commit entry's change kind as a one-letter code (text) or its colour (brush), so
    /// one instance can feed both the text and the foreground of a status label.
    /// </summary>
    public class GitChangeKindConverter : IBindingTypeConverter
    {
        public int GetAffinityForObjects(Type fromType, Type toType)
        {
            return fromType == typeof(GitChangeKind) && (toType == typeof(string) || typeof(Brush).IsAssignableFrom(toType)) ? 100 : 0;
        }

        public bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            if (!(from is GitChangeKind kind))
            {
                result = null;
                return false;
            }

            result = typeof(Brush).IsAssignableFrom(toType) ? (object)ToBrush(kind) : ToCode(kind);
            return true;
        }

        private static string ToCode(GitChangeKind kind)
        {
            switch (kind)
            {
                case GitChangeKind.Unmodified:
                    return string.Empty;
                case GitChangeKind.TypeChanged:
                    return "T";
                default:
                    // Added, Conflicted, Copied, Deleted, Ignored, Modified, Renamed, Unreadable, Untracked
                    return kind.ToString().Substring(0, 1);
            }
        }

        private static Brush ToBrush(GitChangeKind kind)
        {
            switch (kind)
            {
                case GitChangeKind.Added:
                case GitChangeKind.Copied:
                case GitChangeKind.Untracked:
                    return Brushes.Green;
                case GitChangeKind.Deleted:
                case GitChangeKind.Conflicted:
                case GitChangeKind.Unreadable:
                    return Brushes.Red;
                case GitChangeKind.Ignored:
                case GitChangeKind.Unmodified:
                    return Brushes.Gray;
                default:
                    return Brushes.DarkGoldenrod;
            }
        }
    }
}
