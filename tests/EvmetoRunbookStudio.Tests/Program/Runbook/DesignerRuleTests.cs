/*
 * Builds runbook models directly (conditions, command and smart activities, graphical runbooks),
 * runs one helper, code generator, validator or runbook operation on them, and checks the outcome
 * through generated PowerShell text, the property names of validation errors, or the changed
 * model. The tests share no fields; the static Condition helper is their only common code.
 */
using System.Linq;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Validators;
using Xunit;

namespace EvmetoRunbookStudio.Tests.Program.Runbook
{
    public class DesignerRuleTests
    {
        /// <summary>
        /// Builds an And group of two equality comparisons against "Monday" and "May", so a rename
        /// has two comparisons to rewrite.
        /// </summary>
        private static ConditionalExpression Condition(IDataSource first, IDataSource second) =>
            new ConditionalExpression(new GraphicalConditionGroup(LogicalOperator.And, new IGraphicalCondition[]
            {
                new GraphicalComparisonCondition(first, ConditionOperator.EqualTo, new ConstantValueDataSource("Monday")),
                new GraphicalComparisonCondition(second, ConditionOperator.EqualTo, new ConstantValueDataSource("May"))
            }), true);

        [Fact]
        public void RenamingAnActivityOrParameterRenamesEveryComparisonOfAGroup()
        {
            var activities = ConditionalExpressionHelper.UpdateActivityOutputDataSource(
                Condition(new ActivityOutputDataSource("Get") { Path = "Day" }, new ActivityOutputDataSource("Get") { Path = "Month" }), "Get", "Fetch");
            // Both comparisons read "Day" here, so the expected text shows that every occurrence
            // is renamed, not just the first.
            var parameters = ConditionalExpressionHelper.UpdateRunbookParameterDataSource(
                Condition(new RunbookParameterDataSource("Day"), new RunbookParameterDataSource("Day")), "Day", "Weekday");

            Assert.Equal("($ActivityOutput['Fetch'].Day -eq 'Monday' -and $ActivityOutput['Fetch'].Month -eq 'May')", activities.Expression);
            Assert.Equal("($Weekday -eq 'Monday' -and $Weekday -eq 'May')", parameters.Expression);
        }

        [Fact]
        public void GraphicalRunbooksGetTheGraphicalCommentAndScriptsTheHelpKeywords()
        {
            // The builder is returned as a string, so RunbookCommentBuilder must convert
            // implicitly to string.
            string Comment(RunbookType type) => new RunbookCommentBuilder { RunbookType = type, Description = "Starts VMs" };

            Assert.All(new[] { RunbookType.GraphPowerShell, RunbookType.GraphPowerShellWorkflow }, x => Assert.Contains("\tDESCRIPTION", Comment(x)));
            // "\t.DESCRIPTION" does not contain "\tDESCRIPTION", so the two asserts tell the
            // graphical and script comment forms apart.
            Assert.All(new[] { RunbookType.PowerShell, RunbookType.PowerShellWorkflow }, x => Assert.Contains("\t.DESCRIPTION", Comment(x)));
        }

        [Fact]
        public void ACommandActivityTakesTheDefaultSetAndPassesASwitchFromARunbookParameter()
        {
            var restart = new ParameterSet("Default") { Parameters = { new Parameter("Force") { TypeName = "System.Management.Automation.SwitchParameter" } } };
            var activity = new CommandActivity(new CommandActivityType("Vm", "Restart-Vm", new[] { new ParameterSet("ById"), restart }));
            activity.Parameters["Force"] = new RunbookParameterDataSource("Force");

            // "ById" is listed first, yet "Default" is expected, so the set is picked by its name
            // and not by its position.
            Assert.Equal("Default", activity.ParameterSet);
            // EndsWith allows for generated text before the command; the switch is written as
            // -Force:$Force, taking its value from the runbook parameter.
            Assert.EndsWith("Restart-Vm -Force:$Force", new PowerShellCodeGenerator(null).GenerateCode(activity));
        }

        [Fact]
        public void AnUnsetParameterFailsUnderItsOwnIdOnlyWhenItIsRequired()
        {
            var set = new ParameterSet("Default") { Parameters = { new Parameter("Name") { IsRequired = true }, new Parameter("Secret") { IsPassword = true } } };
            var activity = new CommandActivity(new CommandActivityType("Vm", "New-Vm", new[] { set }));
            activity.Parameters["Name"] = new NullDataSource();
            activity.Parameters["Secret"] = new NullDataSource();

            // Only the property names of the errors are kept, because each failure is reported
            // under its parameter's name.
            var failed = new CommandActivityValidator().Validate(activity).Errors.Select(x => x.PropertyName).ToList();

            Assert.Contains("Name", failed);
            // Secret is unset but not required, so it must not fail just for being a password.
            Assert.DoesNotContain("Secret", failed);
        }

        [Fact]
        public void RemovingARunbookParameterClearsTheFiltersThatReadIt()
        {
            var runbook = new GraphicalRunbook { Name = "Report" };
            runbook.AddOrUpdate(new RunbookParameter { Name = "Status" });
            var activity = new SmartActivity(new SmartActivityType("Vmware", "Get-VM"));
            activity.Filters.Add(new FilterValue("Status", Relations.EqualTo, new RunbookParameterDataSource("Status")));
            runbook.AddOrUpdate(activity);

            runbook.RemoveParameter(runbook.Parameters.Single());

            // The filter still holds a RunbookParameterDataSource after the removal, but its
            // ParameterName is now the empty string.
            Assert.Equal(string.Empty, ((RunbookParameterDataSource)activity.Filters.Single().DataSource).ParameterName);
        }

        [Fact]
        public void FiltersAfterAnUnknownOneAreStillChecked()
        {
            var activity = new SmartActivity(new SmartActivityType("Vmware", "Get-VM")) { ConnectionId = "vcenter" };
            // Only "Status" has a design entry, so the "Retired" filter added next is unknown to
            // the design.
            activity.Design.Filters.Add(new SmartFilter("Status"));
            activity.Filters.Add(new FilterValue("Retired", Relations.EqualTo, new ConstantValueDataSource("x")));
            activity.Filters.Add(new FilterValue("Status", Relations.EqualTo, new NullDataSource()));

            var errors = new SmartActivityValidator().Validate(activity).Errors;

            // The single error is for the empty "Status" filter, which shows the validator reports
            // nothing for "Retired" and keeps checking the filters after it.
            Assert.Equal("Status", errors.Single().PropertyName);
        }
    }
}
