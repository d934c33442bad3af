/*
 * Checks how the smart formatters turn data sources into PowerShell text for a named filter or
 * parameter, using the PowerShell format provider. SmartFilterFormatter maps a constant that
 * matches an option's display name to that option's value. Both formatters reject names they were
 * not built with. The parameter formatter also rejects repeated names when it is constructed.
 */
using System;
using Evmeto.IntegrationModule.Common;
using Evmeto.IntegrationModule.Discovery;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services.Core;
using Xunit;

namespace EvmetoRunbookStudio.Tests.Services
{
    public class SmartFormatterTests
    {
        private static readonly PowerShellFormatProvider PowerShell = new PowerShellFormatProvider();

        [Fact]
        public void FilterOptionDisplayNameIsFormattedAsItsValue()
        {
            var filter = new SmartFilter("Size");
            filter.Values.Add(new SmartOption("S", "Small"));
            var formatter = new SmartFilterFormatter(new[] { filter }, PowerShell);

            // Small is the display name of option S, so the value S is written. Medium matches no
            // option and is written as given.
            Assert.Equal("'S'", formatter.Format("Size", new ConstantValueDataSource("Small")));
            Assert.Equal("@(1, 2)", formatter.Format("Size", new ConstantValueDataSource(new[] { 1, 2 })));
            Assert.Equal("'Medium'", formatter.Format("Size", new ConstantValueDataSource("Medium")));
            // A credential asset becomes a Get-AutomationPSCredential call wrapped in parentheses.
            Assert.Equal("(Get-AutomationPSCredential -Name 'x')", formatter.Format("Size", new CredentialAssetDataSource("x")));
            // An unknown filter name throws DiscoveryException.
            Assert.Throws<DiscoveryException>(() => formatter.Format("Color", new ConstantValueDataSource("Red")));
        }

        [Fact]
        public void ParameterValuesBecomePowerShellLiteralsAndReferences()
        {
            var when = new Parameter("When");
            var formatter = new SmartParameterFormatter(new[] { when }, PowerShell);

            // A DateTime becomes a [DateTime] cast of its round-trip ISO text, here in UTC with
            // the Z suffix.
            Assert.Equal("[DateTime]'2026-12-13T10:00:00.0000000Z'",
                formatter.Format("When", new ConstantValueDataSource(new DateTime(2026, 12, 13, 10, 0, 0, DateTimeKind.Utc))));
            Assert.Equal("$null", formatter.Format("When", new ConstantValueDataSource((object)null)));
            // Activity output becomes $ActivityOutput['name'] followed by a dot and the path. An
            // apostrophe in the activity name is doubled.
            Assert.Equal("$ActivityOutput['Get O''Brien'].Name", formatter.Format("When", new ActivityOutputDataSource("Get O'Brien") { Path = "Name" }));
            // An expression is trimmed and wrapped in parentheses, while a bare variable such as
            // $now is left as it is.
            Assert.Equal("(Get-Date -Format o)", formatter.Format("When", new PowerShellExpressionDataSource(" Get-Date -Format o ")));
            Assert.Equal("$now", formatter.Format("When", new PowerShellExpressionDataSource("$now")));
            Assert.Throws<DiscoveryException>(() => formatter.Format("Other", new ConstantValueDataSource(1)));
        }

        [Fact]
        public void RepeatedIdsAreRejected()
        {
            Assert.Throws<ArgumentException>(() => new SmartParameterFormatter(new[] { new Parameter("A"), new Parameter("A") }, PowerShell));
        }
    }
}
