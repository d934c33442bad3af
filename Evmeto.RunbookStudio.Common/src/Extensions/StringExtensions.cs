using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Evmeto.RunbookStudio.Common.Extensions
{
    /// <summary>
    /// Null-tolerant string checks and conversions: emptiness, comparisons, validation of
    /// runbook and file names, paths, Base64 and the quoting used in generated PowerShell.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// The characters that the runbook name message lists as not allowed.
        /// </summary>
        private static readonly char[] InvalidRunbookNameChars = { '\\', '/', ':', '*', '?', '<', '>', '|' };

        private static readonly Regex RunbookParameterNameRegex = new Regex("^[A-Za-z][A-Za-z0-9_-]*$");

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNotNullOrEmpty(this string value)
        {
            return !string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Returns the fallback when the value is null or empty, otherwise the value itself.
        /// </summary>
        public static string IfNullOrEmpty(this string value, string fallback)
        {
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        public static bool EqualsIgnoreCase(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }

        public static bool NotEqualsIgnoreCase(this string value, string other)
        {
            return !string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }

        public static bool EqualsOrdinal(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.Ordinal);
        }

        /// <summary>
        /// string.Format with the current culture, since the formats are user-facing messages.
        /// </summary>
        public static string FormatWith(this string format, params object[] args)
        {
            return string.Format(CultureInfo.CurrentCulture, format, args);
        }

        /// <summary>
        /// False for null, so a missing value needs no quoting.
        /// </summary>
        public static bool ContainsWhiteSpace(this string value)
        {
            return value != null && value.Any(char.IsWhiteSpace);
        }

        public static bool StartsWithWhiteSpace(this string value)
        {
            return !string.IsNullOrEmpty(value) && char.IsWhiteSpace(value[0]);
        }

        /// <summary>
        /// Doubles each underscore so WPF shows it instead of reading it as an access key. Null
        /// stays null.
        /// </summary>
        public static string EscapeUnderscores(this string value)
        {
            return value?.Replace("_", "__");
        }

        /// <summary>
        /// Adds the prefix unless the value already starts with it (ordinal). Null gives the prefix.
        /// </summary>
        public static string EnsureStartsWith(this string value, string prefix)
        {
            if (value == null)
            {
                return prefix;
            }

            return value.StartsWith(prefix, StringComparison.Ordinal) ? value : prefix + value;
        }

        public static string EnsureSentenceStartsWithUpper(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            return char.ToUpper(value[0], CultureInfo.CurrentCulture) + value.Substring(1);
        }

        /// <summary>
        /// Quotes the value as a PowerShell single-quoted string, doubling embedded quotes:
        /// O'Brien gives 'O''Brien'.
        /// </summary>
        public static string ToSingleQuoteString(this string value)
        {
            return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
        }

        /// <summary>
        /// Formats a property path for member access in PowerShell. Each dotted segment that holds
        /// anything other than letters, digits, underscores or indexer brackets is single-quoted,
        /// so "Name.Display Name" gives Name.'Display Name'.
        /// </summary>
        public static string FormatPropertyPath(this string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }

            var segments = path.Split('.')
                .Select(x => x.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '[' || c == ']')
                    ? x
                    : x.ToSingleQuoteString());

            return string.Join(".", segments);
        }

        /// <summary>
        /// Trims the expression and groups it so it stays one argument in a generated command:
        /// multi-line text becomes an invoked script block, text with spaces is put in
        /// parentheses unless it starts with @ (hashtable or array literal), single tokens stay.
        /// </summary>
        public static string FormatPowerShellExpression(this string expression)
        {
            string value = (expression ?? string.Empty).Trim();
            if (!value.ContainsWhiteSpace())
            {
                return value;
            }

            if (value.Contains("\n") || value.Contains("\r"))
            {
                return "(&{" + value + "})";
            }

            return value.StartsWith("@", StringComparison.Ordinal) ? value : "(" + value + ")";
        }

        public static bool IsValidFileName(this string value)
        {
            return !string.IsNullOrWhiteSpace(value) && value.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>
        /// A runbook name must not contain \ / : * ? &lt; &gt; | and must not end with a period.
        /// </summary>
        public static bool IsValidRunbookName(this string value)
        {
            return !string.IsNullOrEmpty(value) &&
                   value.IndexOfAny(InvalidRunbookNameChars) < 0 &&
                   !value.EndsWith(".", StringComparison.Ordinal);
        }

        /// <summary>
        /// A letter followed by letters, digits, hyphens or underscores; no white space.
        /// </summary>
        public static bool IsValidRunbookParameterName(this string value)
        {
            return value != null && RunbookParameterNameRegex.IsMatch(value);
        }

        /// <summary>
        /// The text before the first line break; the whole value when it has none.
        /// </summary>
        public static string GetFirstLine(this string value)
        {
            if (value == null)
            {
                return null;
            }

            int index = value.IndexOfAny(new[] { '\r', '\n' });
            return index < 0 ? value : value.Substring(0, index);
        }

        /// <summary>
        /// The text after the first line break; empty when there is only one line.
        /// </summary>
        public static string SkipFirstLine(this string value)
        {
            if (value == null)
            {
                return null;
            }

            int index = value.IndexOf('\n');
            return index < 0 ? string.Empty : value.Substring(index + 1);
        }

        /// <summary>
        /// A hash that stays the same between runs and processes, unlike string.GetHashCode.
        /// Null gives 0.
        /// </summary>
        public static int GetStableHashCode(this string value)
        {
            if (value == null)
            {
                return 0;
            }

            unchecked
            {
                int hash = 5381;
                foreach (char c in value)
                {
                    hash = (hash * 33) ^ c;
                }

                return hash;
            }
        }

        /// <summary>
        /// Combines a folder with a relative path that may use forward slashes, as git paths do.
        /// </summary>
        public static string CombinePaths(this string path, string relativePath)
        {
            return Path.Combine(path, relativePath.Replace('/', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// The path relative to the base folder. A path outside the base climbs upward, for
        /// example ..\other\file.xml.
        /// </summary>
        public static string GetRelativePath(this string path, string basePath)
        {
            string baseFolder = Path.GetFullPath(basePath);
            if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                baseFolder += Path.DirectorySeparatorChar;
            }

            Uri relativeUri = new Uri(baseFolder).MakeRelativeUri(new Uri(Path.GetFullPath(path)));
            return Uri.UnescapeDataString(relativeUri.ToString()).Replace('/', Path.DirectorySeparatorChar);
        }

        public static bool IsMatch(this string value, string pattern, RegexOptions options)
        {
            return value != null && Regex.IsMatch(value, pattern, options);
        }

        /// <summary>
        /// Every match of the pattern in the value; none for null.
        /// </summary>
        public static MatchCollection Matches(this string value, string pattern)
        {
            return Regex.Matches(value ?? string.Empty, pattern);
        }

        /// <summary>
        /// Text search as the search boxes offer it: substring, case-insensitive unless MatchCase,
        /// whole words only with WholeWord, and the search text read as a regular expression with
        /// UseRegularExpressions. An invalid expression matches nothing.
        /// </summary>
        public static bool IsMatch(this string value, string searchText, TextSearchOptions options)
        {
            if (value == null || searchText == null)
            {
                return false;
            }

            string pattern = (options & TextSearchOptions.UseRegularExpressions) != 0
                ? searchText
                : Regex.Escape(searchText);

            if ((options & TextSearchOptions.WholeWord) != 0)
            {
                pattern = @"\b(?:" + pattern + @")\b";
            }

            var regexOptions = (options & TextSearchOptions.MatchCase) != 0
                ? RegexOptions.None
                : RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;

            try
            {
                return Regex.IsMatch(value, pattern, regexOptions);
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// Encodes the text as UTF-8 and then as Base64.
        /// </summary>
        public static string ToBase64String(this string value)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
        }

        public static string ToBase64String(this byte[] data)
        {
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// Decodes Base64 text written by ToBase64String back to the original string.
        /// </summary>
        public static string FromBase64String(this string value)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(value));
        }

        /// <summary>
        /// A readable stream over the UTF-8 bytes of the text.
        /// </summary>
        public static Stream GenerateStream(this string value)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(value ?? string.Empty));
        }
    }
}
