/*
 * Exercises the runbook document paths: saving and opening graphical runbooks, treating script
 * runbooks as their plain text, validating before upload, and turning a graphical link condition
 * into PowerShell. CreateRunbook builds the shared fixture of two script activities joined by a
 * conditional pipeline link, plus one parameter. Condition supplies the condition tree that both
 * the fixture and the generator test use.
 */
using System.Linq;
using Evmeto.RunbookStudio.Common.Exceptions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Serialization;
using Evmeto.RunbookStudio.Validators;
using Xunit;

namespace EvmetoRunbookStudio.Tests.Program.Start
{
    public class DocumentJobTests
    {
        /// <summary>
        /// Returns a new runbook on each call, so a test that changes one copy, as the validator
        /// test does, leaves the others untouched.
        /// </summary>
        private static GraphicalRunbook CreateRunbook()
        {
            var runbook = new GraphicalRunbook { Name = "Deploy", RunbookType = RunbookType.GraphPowerShell };
            var get = new WorkflowScriptActivity { Name = "Get", Process = "Get-Date" };
            var write = new WorkflowScriptActivity { Name = "Write", Process = "Write-Output $Get" };
            runbook.AddPipelineLink(get, write);
            runbook.AddOrUpdate(new RunbookParameter { Name = "Target" });
            // GetLink reads the link that AddPipelineLink just created. The condition carries both
            // the graphical tree and its textual Expression, and the round-trip test compares the
            // Expression.
            runbook.GetLink(get, write).Condition = new ConditionalExpression(Condition(), true) { Expression = "$Get.Day -eq 'Monday'" };
            return runbook;
        }

        /// <summary>
        /// An OR of two comparisons: the Day path of Get's output equal to a constant, and the
        /// Target parameter not equal to the empty string.
        /// </summary>
        private static IGraphicalCondition Condition() => new GraphicalConditionGroup(LogicalOperator.Or, new IGraphicalCondition[]
        {
            new GraphicalComparisonCondition(new ActivityOutputDataSource("Get") { Path = "Day" }, ConditionOperator.EqualTo, new ConstantValueDataSource("Monday")),
            new GraphicalComparisonCondition(new RunbookParameterDataSource("Target"), ConditionOperator.NotEqualTo, new EmptyStringConstantValueDataSource())
        });

        // D4 save / D2 open of a .runbook file
        [Fact]
        public void ALocalRunbookIsOpenedBackEqual()
        {
            var serializer = new LocalRunbookSerializer();
            var source = CreateRunbook();

            // The same serializer writes and reads the text, and the cast shows the result comes
            // back as a GraphicalRunbook.
            var copy = (GraphicalRunbook)serializer.Deserialize(serializer.Serialize(source));

            // Activity.IdComparer compares activities only by Id, so the Process check on the next
            // line covers their content separately.
            Assert.Equal(source.Activities, copy.Activities, Activity.IdComparer);
            Assert.Equal("Write-Output $Get", ((WorkflowScriptActivity)copy.FindActivityByName("Write")).Process);
            var link = copy.Links.Single();
            Assert.Equal((LinkType.Pipeline, "$Get.Day -eq 'Monday'"), (link.LinkType, link.Condition.Expression));
            Assert.Equal("Target", copy.Parameters.Single().Name);
        }

        [Fact]
        public void AFileThatIsNoRunbookIsRefused()
        {
            // A bare PowerShell script is not accepted as a local runbook and raises
            // InvalidRunbookException.
            Assert.Throws<InvalidRunbookException>(() => new LocalRunbookSerializer().Deserialize("param($x) Get-Date"));
        }

        // D17 script runbooks (.ps1)
        [Fact]
        public void AScriptRunbookIsItsScript()
        {
            var serializer = new ScriptedRunbookSerializer(RunbookType.PowerShell);

            var runbook = (ScriptedRunbook)serializer.Deserialize("Get-Date");

            Assert.Equal((RunbookType.PowerShell, "Get-Date"), (runbook.RunbookType, serializer.Serialize(runbook)));
            // Serializing a graphical runbook with the script serializer gives an empty string,
            // not an exception.
            Assert.Equal(string.Empty, serializer.Serialize(CreateRunbook()));
        }

        // D16 validation before upload
        [Fact]
        public void TheGraphicalValidatorPassesAValidRunbookAndNamesTheFaults()
        {
            var validator = new GraphicalRunbookValidator();
            Assert.True(validator.Validate(CreateRunbook()).IsValid);

            var runbook = CreateRunbook();
            // Two faults are added: a colon in the name, and a sequence link from Write back to
            // Get. Together with the existing Get-to-Write pipeline link, that sequence link forms
            // a cycle.
            runbook.Name = "bad:name";
            runbook.AddSequenceLink(runbook.FindActivityByName("Write"), runbook.FindActivityByName("Get"));
            var errors = validator.Validate(runbook).Errors.Select(x => x.ErrorMessage).ToList();

            // Messages are matched by prefix, so any details that follow them do not affect the
            // check.
            Assert.Contains(errors, x => x.StartsWith("The runbook name is not valid."));
            Assert.Contains(errors, x => x.StartsWith("A cycle occurs"));
        }

        [Fact]
        public void TheScriptedValidatorWantsAName()
        {
            var errors = new ScriptedRunbookValidator().Validate(new ScriptedRunbook { Script = "Get-Date" }).Errors;

            // A runbook with a script but no name yields exactly one error.
            Assert.Equal("A Runbook Name is required", errors.Single().ErrorMessage);
        }

        // D6 link condition
        [Fact]
        public void TheConditionGeneratorWritesPowerShell()
        {
            // Activity output is written as $ActivityOutput['Get'] with the path appended, a
            // runbook parameter as $Target, and the empty-string constant as ''. The two
            // comparisons are joined with -or inside one pair of parentheses.
            Assert.Equal("($ActivityOutput['Get'].Day -eq 'Monday' -or $Target -ne '')", PowerShellConditionGenerator.Generate(Condition()));
        }
    }
}
