/*
 * A ReactiveUI binding converter for git file status: GetAffinityForObjects claims GitFileStatus
 * bindings whose target is text or a brush, and TryConvert picks ToBrush or ToCode from the
 * requested target type. The letter table and the colour table are separate switches, so a
 * status's letter and its colour are maintained independently.
 */
using System;
using System.Windows.Media;
using Evmeto.RunbookStudio.Models.Team;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Converters
{
    /// <summary>
    /// Shows a file's git status as a one-letter code (text) or its colour (brush), so one
    /// instance can feed both the text and the foreground of a status label. Keeps no state.
    /// </summary>
    public class GitFileStatusConverter : IBindingTypeConverter
    {
        public int GetAffinityForObjects(Type fromType, Type toType)
        {
            // Any Brush subtype counts as a brush target. Any other pair scores 0, which leaves
            // the binding to another converter.
            return fromType == typeof(GitFileStatus) && (toType == typeof(string) || typeof(Brush).IsAssignableFrom(toType)) ? 100 : 0;
        }

        public bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            // Input that is not a GitFileStatus, including null, is reported as a failed
            // conversion.
            if (!(from is GitFileStatus status))
            {
                result = null;
                return false;
            }

            // Any target not assignable to Brush gets the letter, including object.
            result = typeof(Brush).IsAssignableFrom(toType) ? (object)ToBrush(status) : ToCode(status);
            return true;
        }

        private static string ToCode(GitFileStatus status)
        {
            // The index and workdir variants of a change share one letter; for example,
            // ModifiedInWorkdir gives "M". Statuses without a case, such as Unaltered, give an
            // empty string.
            switch (status)
            {
                case GitFileStatus.NewInIndex:
                    return "A";
                case GitFileStatus.Untracked:
                    return "U";
                case GitFileStatus.ModifiedInIndex:
                case GitFileStatus.ModifiedInWorkdir:
                    return "M";
                case GitFileStatus.DeletedFromIndex:
                case GitFileStatus.DeletedFromWorkdir:
                    return "D";
                case GitFileStatus.RenamedInIndex:
                case GitFileStatus.RenamedInWorkdir:
                    return "R";
                case GitFileStatus.TypeChangeInIndex:
                case GitFileStatus.TypeChangeInWorkdir:
                    return "T";
                case GitFileStatus.Conflicted:
                    return "C";
                case GitFileStatus.Ignored:
                    return "I";
                default:
                    return string.Empty;
            }
        }

        private static Brush ToBrush(GitFileStatus status)
        {
            // The default colour covers every status not listed here, such as ModifiedInIndex,
            // RenamedInWorkdir or the type changes.
            switch (status)
            {
                case GitFileStatus.NewInIndex:
                case GitFileStatus.Untracked:
                    return Brushes.Green;
                case GitFileStatus.DeletedFromIndex:
                case GitFileStatus.DeletedFromWorkdir:
                case GitFileStatus.Conflicted:
                case GitFileStatus.Unreadable:
                    return Brushes.Red;
                case GitFileStatus.Ignored:
                case GitFileStatus.Unaltered:
                case GitFileStatus.Nonexistent:
                    return Brushes.Gray;
                default:
                    return Brushes.DarkGoldenrod;
            }
        }
    }
}
