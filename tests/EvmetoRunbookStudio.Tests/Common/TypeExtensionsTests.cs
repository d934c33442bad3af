/*
 * Checks the Type extensions used for parameters: default values, which types can take a constant
 * value, allowed values, and display names.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using Evmeto.RunbookStudio.Common.Extensions;
using Xunit;

namespace EvmetoRunbookStudio.Tests.Common
{
    public class TypeExtensionsTests
    {
        [Fact]
        public void DefaultValuesFollowTheParameterRules()
        {
            // The DateTime default is in UTC and falls on a whole second.
            var now = (DateTime)typeof(DateTime).GetDefaultValue();
            Assert.Equal(DateTimeKind.Utc, now.Kind);
            Assert.Equal(0, now.Ticks % TimeSpan.TicksPerSecond);
            Assert.Equal(0, ((DateTimeOffset)typeof(DateTimeOffset).GetDefaultValue()).Ticks % TimeSpan.TicksPerSecond);
            // A switch parameter defaults to false.
            Assert.Equal(false, typeof(SwitchParameter).GetDefaultValue());
            // A nullable type defaults to null, while int gives 0.
            Assert.Null(typeof(int?).GetDefaultValue());
            Assert.Equal(0, typeof(int).GetDefaultValue());
        }

        [Fact]
        public void ConstantValuesAreJudgedByElementAndUnderlyingType()
        {
            Assert.True(typeof(byte).IsConstantValueDataSourceSupported());
            // byte[] is rejected although byte is accepted, while int?[] is accepted.
            Assert.False(typeof(byte[]).IsConstantValueDataSourceSupported());
            Assert.True(typeof(int?[]).IsConstantValueDataSourceSupported());
            Assert.True(typeof(SwitchParameter).IsConstantValueDataSourceSupported());
            Assert.False(typeof(Uri).IsConstantValueDataSourceSupported());
            // A null type gives false instead of throwing, unlike GetAlias below.
            Assert.False(((Type)null).IsConstantValueDataSourceSupported());
        }

        [Fact]
        public void AllowedValuesAndNamesOfTypes()
        {
            Assert.Equal(Enum.GetNames(typeof(DayOfWeek)), typeof(DayOfWeek).GetAllowedValues());
            // bool lists true before false; string has no fixed set, so the result is empty.
            Assert.Equal(new object[] { true, false }, typeof(bool).GetAllowedValues());
            Assert.Empty(typeof(string).GetAllowedValues());
            // Generic names are written with angle brackets and the arguments' type names, without
            // the arity suffix.
            Assert.Equal("Dictionary<String, List<Int32>>", typeof(Dictionary<string, List<int>>).GetFriendlyName());
            // int gets its C# keyword, while Uri has none and keeps its type name.
            Assert.Equal("int", typeof(int).GetAlias());
            Assert.Equal("Uri", typeof(Uri).GetAlias());
            Assert.Throws<ArgumentNullException>(() => ((Type)null).GetAlias());
        }
    }
}
