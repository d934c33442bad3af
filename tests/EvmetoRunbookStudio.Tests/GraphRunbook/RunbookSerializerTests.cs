/*
 * Round-trips a graph runbook through RunbookSerializer. Serialize wraps the runbook and its type
 * in a container whose definition is Base64 text, DeserializeRunbookContainer reads that container
 * back, and GetRunbook rebuilds the model from it. The theory checks that each kind of bad input
 * to Deserialize surfaces as RunbookSerializationException.
 */
using System;
using System.Linq;
using System.Text;
using Evmeto.Azure.GraphRunbook.Model;
using Evmeto.Azure.GraphRunbook.Model.ExecutableView;
using Evmeto.Azure.GraphRunbook.Model.Serialization;
using Xunit;

namespace EvmetoRunbookStudio.Tests.GraphRunbook
{
    public class RunbookSerializerTests
    {
        [Fact]
        public void SerializedRunbookReadsBackWithItsActivitiesLinksAndType()
        {
            var runbook = new Evmeto.Azure.GraphRunbook.Model.GraphRunbook();
            var script = runbook.AddActivity(new InlineScriptActivity("Get data") { ScriptBlock = "Get-Date" });
            var junction = runbook.AddActivity(new JunctionActivity("Join"));
            // The link runs from the script to the junction as a pipeline, and the asserts read it
            // back by source entity id and link type.
            runbook.AddLink(new Link(script, junction, LinkType.Pipeline));

            string serialized = RunbookSerializer.Serialize(runbook, RunbookType.GraphPowerShell);
            RunbookContainer container = RunbookSerializer.DeserializeRunbookContainer(serialized);
            var copy = RunbookSerializer.GetRunbook(container);

            Assert.Equal(RunbookType.GraphPowerShell, container.RunbookType);
            // Azure reads the definition by the type names of its own model assembly.
            string definition = Encoding.UTF8.GetString(Convert.FromBase64String(container.RunbookDefinition));
            Assert.Contains("Orchestrator.GraphRunbook.Model.GraphRunbook", definition);
            // Activity order survives the round trip, with the script added first and the junction
            // second.
            Assert.Equal(new[] { "Get data", "Join" }, copy.Activities.Select(x => x.Name.ToString()));
            Assert.Equal("Get-Date", copy.Activities.OfType<IInlineScriptActivity>().Single().ScriptBlock);
            ILink link = copy.Links.Single();
            Assert.Equal(script.EntityId, link.SourceActivityEntityId);
            Assert.Equal(LinkType.Pipeline, link.LinkType);
        }

        /// <summary>
        /// Each case breaks one part: a RunbookType of Unknown, a schema version that is not a
        /// number, a definition that is not Base64, or a missing definition.
        /// </summary>
        [Theory]
        [InlineData("{\"SchemaVersion\":\"1.10\",\"RunbookType\":\"Unknown\",\"RunbookDefinition\":\"AA==\"}")]
        [InlineData("{\"SchemaVersion\":\"one\",\"RunbookDefinition\":\"AA==\"}")]
        [InlineData("{\"SchemaVersion\":\"1.10\",\"RunbookDefinition\":\"not base64\"}")]
        [InlineData("{\"SchemaVersion\":\"1.10\"}")]
        public void RefusedInputEndsInRunbookSerializationException(string serialized)
        {
            Assert.Throws<RunbookSerializationException>(() => RunbookSerializer.Deserialize(serialized));
        }
    }
}
