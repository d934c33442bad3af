/*
 * Checks how FinalizeContext turns the user's choices into a configured CommandActivity. It covers
 * choosing a parameter set, binding parameters to user values, constants, filter arrays or
 * hashtables, and formatting these as PowerShell. NewVmCommand builds a command with a named set
 * and the all-parameters set. Each test creates a new context over it, calls UseParameterSet
 * first, and then chains SetParameter with a target. The resulting data sources land in
 * CommandActivity.Parameters, where the tests read them back.
 */
using System;
using System.Linq;
using Evmeto.IntegrationModule.Common;
using Evmeto.IntegrationModule.Discovery;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Services.Core;
using Xunit;

namespace EvmetoRunbookStudio.Tests.Services
{
    public class FinalizeContextTests
    {
        private static readonly PowerShellFormatProvider PowerShell = new PowerShellFormatProvider();

        /// <summary>
        /// ById is listed before __AllParameterSets, so choosing Default cannot simply take the
        /// first set.
        /// </summary>
        private static CommandActivity NewVmCommand()
        {
            var all = new ParameterSet("__AllParameterSets");
            all.Parameters.Add(new Parameter("Name") { IsRequired = true });
            all.Parameters.Add(new Parameter("Filter"));
            all.Parameters.Add(new Parameter("Tags"));
            var byId = new ParameterSet("ById");
            byId.Parameters.Add(new Parameter("Id") { IsRequired = true });
            return new CommandActivity(new CommandActivityType("VmModule", "Get-Vm", new[] { byId, all }));
        }

        [Fact]
        public void DefaultParameterSetIsTheSetForAllParameters()
        {
            var context = new FinalizeContext(NewVmCommand());

            // "Default" selects the set named __AllParameterSets.
            context.UseParameterSet("Default");

            Assert.Equal("__AllParameterSets", context.CommandActivity.ParameterSet);
            Assert.Equal("Get-Vm", ((IFinalizeContext)context).ActivityName);
            // A command built without parameter sets makes UseParameterSet throw
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => new FinalizeContext(new CommandActivity(new CommandActivityType("M", "C"))).UseParameterSet("Any"));
        }

        [Fact]
        public void ParametersTakeTheValuesTheUserSet()
        {
            var context = new FinalizeContext(NewVmCommand());
            // ParameterValues holds the user's values under the user's own names, and ToParameter
            // looks values up by those names.
            context.ParameterValues["VmName"] = new ConstantValueDataSource("web01");
            context.ParameterValues["Unset"] = new NullDataSource();

            // Only Name ends up set. Filter points to a key missing from ParameterValues and Tags
            // gets a null constant, so both are left out.
            context.UseParameterSet("Default")
                   .SetParameter("Name").ToParameter("VmName")
                   .SetParameter("Filter").ToParameter("Missing")
                   .SetParameter("Tags").ToConstantValue(null);

            Assert.Equal(new[] { "Name" }, context.CommandActivity.Parameters.Keys);
            Assert.Equal("web01", ((ConstantValueDataSource)context.CommandActivity.Parameters["Name"]).Value);
            // A NullDataSource value counts as not set.
            Assert.True(context.IsParameterSet("VmName"));
            Assert.False(context.IsParameterSet("Unset"));
            // Naming a parameter that is not in the chosen set throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => ((ICommandActivityBuilder)context).SetParameter("Nope"));
        }

        [Fact]
        public void FiltersBecomeAnArrayOfObjectsSortedById()
        {
            var context = new FinalizeContext(NewVmCommand());
            // The State option maps the display name Running to id 1, so the emitted Value is '1'
            // and not the text.
            var state = new SmartFilter("State");
            state.Values.Add(new SmartOption(1, "Running"));
            context.FilterDefinitions.Add(state);
            context.FilterDefinitions.Add(new SmartFilter("Name"));
            context.FilterValues.Add(new FilterValue("State", Relations.EqualTo, new ConstantValueDataSource("Running")));
            context.FilterValues.Add(new FilterValue("Name", Relations.StartsWith, new VariableAssetDataSource("Prefix")));

            // Each FilterValue becomes a PSCustomObject with Id, Operator and Value. The array is
            // sorted by Id, so Name comes before State even though it was added second.
            context.UseParameterSet("Default").SetParameter("Filter").ToFilterExpression(PowerShell);

            Assert.Equal(
                "@([PSCustomObject]@{Id = 'Name'; Operator = 'StartsWith'; Value = (Get-AutomationVariable -Name 'Prefix')}," +
                "[PSCustomObject]@{Id = 'State'; Operator = 'EqualTo'; Value = '1'})",
                ((PowerShellExpressionDataSource)context.CommandActivity.Parameters["Filter"]).Expression);
            // Filter names are matched ignoring case.
            Assert.True(context.IsFilterSet("state"));
        }

        [Fact]
        public void NoFiltersOmitAnOptionalParameter()
        {
            var context = new FinalizeContext(NewVmCommand());

            // With no filter values the optional Filter parameter is not added at all. The
            // generated expression on its own is the empty array @().
            context.UseParameterSet("Default").SetParameter("Filter").ToFilterExpression(PowerShell);

            Assert.Empty(context.CommandActivity.Parameters);
            Assert.Equal("@()", context.GenerateFilterExpression(PowerShell));
        }

        [Fact]
        public void HashtableHoldsTheDynamicParametersOfTheTag()
        {
            // Only IsDynamic parameters go into the hashtable, and the tag picks which of them:
            // without UsingTag only the untagged Owner, with Billing only Cost. Size is not
            // dynamic, so it never appears.
            var context = new FinalizeContext(NewVmCommand(), new FinalizeOptions());
            context.ParameterDefinitions.Add(new Parameter("Owner") { IsDynamic = true });
            context.ParameterDefinitions.Add(new Parameter("Cost") { IsDynamic = true, Tag = "Billing" });
            context.ParameterDefinitions.Add(new Parameter("Size"));
            context.ParameterValues["Owner"] = new ConstantValueDataSource("O'Neil");
            context.ParameterValues["Cost"] = new ConstantValueDataSource(12.5);
            context.ParameterValues["Size"] = new ConstantValueDataSource(3);

            context.UseParameterSet("Default").SetParameter("Tags").ToHashTableExpression(PowerShell);
            var untagged = ((PowerShellExpressionDataSource)context.CommandActivity.Parameters["Tags"]).Expression;
            context.UseParameterSet("Default").SetParameter("Tags").UsingTag("Billing").ToHashTableExpression(PowerShell);
            var billing = ((PowerShellExpressionDataSource)context.CommandActivity.Parameters["Tags"]).Expression;

            // Strings are single-quoted with any apostrophe doubled, while numbers stay bare.
            Assert.Equal("@{'Owner' = 'O''Neil'}", untagged);
            Assert.Equal("@{'Cost' = 12.5}", billing);
        }

        [Fact]
        public void SplattingSpreadsTheHashtableOverLines()
        {
            // With Splatting on, each entry goes on its own tab-indented line between the braces,
            // using Environment.NewLine.
            var context = new FinalizeContext(NewVmCommand(), new FinalizeOptions { Splatting = true });
            context.ParameterDefinitions.Add(new Parameter("A") { IsDynamic = true });
            context.ParameterDefinitions.Add(new Parameter("B") { IsDynamic = true });
            context.ParameterValues["A"] = new ConstantValueDataSource(true);
            // A runbook parameter source is written as a $-variable, and true as $true.
            context.ParameterValues["B"] = new RunbookParameterDataSource("Input");

            context.UseParameterSet("Default").SetParameter("Tags").ToHashTableExpression(PowerShell);

            var nl = Environment.NewLine;
            Assert.Equal("@{" + nl + "\t'A' = $true" + nl + "\t'B' = $Input" + nl + "}",
                ((PowerShellExpressionDataSource)context.CommandActivity.Parameters["Tags"]).Expression);
        }
    }
}
