using System;

namespace Evmeto.RunbookStudio.Common.Extensions
{
    /// <summary>
    /// How StringExtensions.IsMatch compares a name with the text typed in a search box.
    /// </summary>
    [Flags]
    public enum TextSearchOptions
    {
        None = 0,
        MatchCase = 1,
        WholeWord = 2,

        /// <summary>
        /// Same flag as WholeWord; the cloud tree's search names it this way.
        /// </summary>
        MatchWholeWord = WholeWord,
        UseRegularExpressions = 4
    }
}
