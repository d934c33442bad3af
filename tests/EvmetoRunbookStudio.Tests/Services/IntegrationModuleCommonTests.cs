/*
 * Checks the shared helpers of the integration module library: the PowerShell formatter that turns
 * .NET values into literals, ValueConverter's parsing and type changes, and the null and
 * whitespace string extensions.
 */
using System;
using System.Collections.Generic;
using Evmeto.IntegrationModule.Common;
using Evmeto.IntegrationModule.Common.Extensions;
using Xunit;

namespace EvmetoRunbookStudio.Tests.Services
{
    public class IntegrationModuleCommonTests
    {
        /// <summary>
        /// The provider hands out its ICustomFormatter through GetFormat. Asking for any other type
        /// yields null, as the last assertion checks.
        /// </summary>
        private static readonly ICustomFormatter PowerShell = (ICustomFormatter)new PowerShellFormatProvider().GetFormat(typeof(ICustomFormatter));

        [Fact]
        public void ValuesBecomePowerShellLiterals()
        {
            Assert.Equal("$false", PowerShell.Format(null, false, null));
            // Strings are single-quoted with embedded apostrophes doubled, and enums become their
            // name in quotes.
            Assert.Equal("'it''s'", PowerShell.Format(null, "it's", null));
            Assert.Equal("1.5", PowerShell.Format(null, 1.5m, null));
            Assert.Equal("'Friday'", PowerShell.Format(null, DayOfWeek.Friday, null));
            // Arrays become @(...) with comma-space separators, and dictionaries become @{'key' =
            // value} with null written as $null.
            Assert.Equal("@('a', 2)", PowerShell.Format(null, new object[] { "a", 2 }, null));
            Assert.Equal("@{'k' = $null}", PowerShell.Format(null, new Dictionary<string, object> { ["k"] = null }, null));
            Assert.Null(new PowerShellFormatProvider().GetFormat(typeof(string)));
        }

        [Fact]
        public void ValueConverterParsesTextAndChangesTypes()
        {
            var converter = new ValueConverter();

            Assert.Equal(42, converter.Convert("42", typeof(int), null));
            // Enum names are parsed ignoring case.
            Assert.Equal(DayOfWeek.Monday, converter.Convert("monday", typeof(DayOfWeek), null));
            Assert.Equal(new Guid("6f9619ff-8b86-d011-b42d-00cf4fc964ff"), converter.Convert("6f9619ff-8b86-d011-b42d-00cf4fc964ff", typeof(Guid), null));
            // Values that are not strings are changed to the target type, so int 3 becomes long
            // 3L.
            Assert.Equal(3L, converter.Convert(3, typeof(long), null));
            // A null input gives null rather than the target type's default.
            Assert.Null(converter.Convert(null, typeof(int), null));
            // Text that does not parse raises FormatException.
            Assert.Throws<FormatException>(() => converter.Convert("many", typeof(int), null));
        }

        [Fact]
        public void StringAndObjectChecks()
        {
            Assert.True(((string)null).IsNullOrEmpty());
            Assert.True("a".IsNotNullOrEmpty());
            Assert.True("a b".ContainsWhiteSpace());
            // ContainsWhiteSpace treats null as false.
            Assert.False(((string)null).ContainsWhiteSpace());
            Assert.False(((object)null).IsNotNull());
        }
    }
}
