/*
 * Checks the copy constructor of GraphicalRunbook and the Copy methods of activities.
 * CreateRunbook builds three activities joined through a junction by a sequence link and a
 * pipeline link, with a parameter and a nested condition on the first link. The tests show that
 * the copy keeps activity and link ids and ends, that its activities point back to the copy, and
 * that activity flags and parameter tags carry over. Editing the copy's condition, activities or
 * outputs leaves the source unchanged.
 */
using System.Linq;
using Evmeto.RunbookStudio.Models;
using Xunit;

namespace EvmetoRunbookStudio.Tests.Models
{
    public class GraphicalRunbookCopyTests
    {
        private static GraphicalRunbook CreateRunbook()
        {
            var runbook = new GraphicalRunbook { Name = "Deploy" };
            var get = new WorkflowScriptActivity { Name = "Get", Process = "Get-Date" };
            // The junction gets no name here, yet later lookups find it as Junction.
            var junction = new JunctionActivity();
            var write = new WorkflowScriptActivity { Name = "Write" };
            // No activity is added on its own; the links place all three activities in the
            // runbook.
            runbook.AddSequenceLink(get, junction);
            runbook.AddPipelineLink(junction, write);
            runbook.AddOrUpdate(new RunbookParameter { Name = "Target" });

            var condition = new GraphicalConditionGroup(LogicalOperator.Or, new IGraphicalCondition[]
            {
                new GraphicalComparisonCondition(new ActivityOutputDataSource("Get") { Path = "Day" }, ConditionOperator.EqualTo, new ConstantValueDataSource("Monday")),
                new GraphicalComparisonCondition(new RunbookParameterDataSource("Target"), ConditionOperator.NotEqualTo, new EmptyStringConstantValueDataSource())
            });
            // GetLink finds the sequence link made above by its two ends. The straight style and
            // condition set on it are what the copy tests compare.
            var link = runbook.GetLink(get, junction);
            link.LinkStyle = LinkStyle.Straight;
            link.Condition = new ConditionalExpression(condition, true) { Expression = "$Get.Day -eq 'Monday'" };
            return runbook;
        }

        [Fact]
        public void ACopyHasTheSameElementsAttachedToItself()
        {
            var source = CreateRunbook();

            var copy = new GraphicalRunbook(source);

            // Activities are compared with Activity.IdComparer, so the copy keeps each activity's
            // id.
            Assert.Equal(source.Activities, copy.Activities, Activity.IdComparer);
            // Each link keeps its id, both ends, its type, its style and its condition expression.
            Assert.Equal(source.Links.Select(x => (x.Id, x.ParentActivity, x.ChildActivity, x.LinkType, x.LinkStyle, x.Condition.Expression)),
                copy.Links.Select(x => (x.Id, x.ParentActivity, x.ChildActivity, x.LinkType, x.LinkStyle, x.Condition.Expression)));
            Assert.Equal("Target", copy.Parameters.Single().Name);
            var write = copy.FindActivityByName("Write");
            Assert.Same(copy, write.Runbook);
            // FindAncestors from Write reaches both Junction and Get, so the copied links join the
            // copied activities. The names are sorted so the check does not depend on order.
            Assert.Equal(new[] { "Get", "Junction" }, write.FindAncestors().Select(x => x.Name).OrderBy(x => x));
            Assert.True(write.HasPipelineFrom(copy.FindActivityByName("Junction")));
            Assert.False(copy.IsCyclical());
        }

        [Fact]
        public void CopiedActivitiesKeepTheirFlagsAndParameterTags()
        {
            var code = new WorkflowScriptActivity { Name = "Code", ExceptionsToErrors = true };
            var design = new SmartDesign();
            design.Parameters.Add(new Parameter("Filter") { Tag = "Vm" });
            design.Filters.Add(new SmartFilter("Name") { IsIgnoreCaseSupported = true });
            // The parameter set All is marked as the default, and the copied activity type must
            // still return it from GetDefaultParameterSet.
            var command = new CommandActivity(new CommandActivityType("Vm", "Get-Vm", new[] { new ParameterSet("ById"), new ParameterSet("All") { IsDefault = true } }));

            Assert.True(((WorkflowScriptActivity)code.Copy()).ExceptionsToErrors);
            Assert.Equal("Vm", new SmartDesign(design).Parameters.Single().Tag);
            Assert.True(new SmartDesign(design).Filters.Single().IsIgnoreCaseSupported);
            Assert.Equal("All", ((CommandActivity)command.Copy()).ActivityType.GetDefaultParameterSet().Name);
        }

        [Fact]
        public void EditingACopyLeavesTheSourceUnchanged()
        {
            var source = CreateRunbook();
            var copy = new GraphicalRunbook(source);

            // The copy's link condition is edited in place: operands are changed and the second
            // comparison removed, and then an activity's process and a new output are changed too.
            var copiedGroup = (GraphicalConditionGroup)copy.Links.First().Condition.GraphicalCondition;
            var comparison = (GraphicalComparisonCondition)copiedGroup.Conditions[0];
            ((ActivityOutputDataSource)comparison.LeftOperand).Path = "Month";
            ((ConstantValueDataSource)comparison.RightOperand).Value = "May";
            copiedGroup.Conditions.RemoveAt(1);
            ((WorkflowScriptActivity)copy.FindActivityByName("Get")).Process = "Get-Item";
            copy.AddOrUpdate(new RunbookOutput { TypeName = "System.String" });

            var sourceGroup = (GraphicalConditionGroup)source.Links.First().Condition.GraphicalCondition;
            var sourceComparison = (GraphicalComparisonCondition)sourceGroup.Conditions[0];
            // The source still has both comparisons with their original operands, so the copy
            // holds its own condition tree, data sources and activities.
            Assert.Equal(2, sourceGroup.Conditions.Count);
            Assert.Equal("Get.Day (Activity output) EqualTo Monday (Constant value)", sourceComparison.ToString());
            Assert.Equal("Get-Date", ((WorkflowScriptActivity)source.FindActivityByName("Get")).Process);
            // Adding an output to the copy leaves the source's OutputTypes empty.
            Assert.Empty(source.OutputTypes);
        }
    }
}
