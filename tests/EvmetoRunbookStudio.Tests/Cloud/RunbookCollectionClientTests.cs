using System.Linq;
using System.Threading.Tasks;
using Azure.ResourceManager.Automation;
using Evmeto.RunbookStudio.Cloud.Core;
using Evmeto.RunbookStudio.Models;
using Xunit;

namespace EvmetoRunbookStudio.Tests.Cloud
{
    public class RunbookCollectionClientTests
    {
        [Fact]
        public async Task RunbookIsCreatedListedFromTheLocalStoreUpdatedAndDeleted()
        {
            using (var cloud = new StandInAccount())
            {
                var created = await cloud.CreateRunbook("Hello-World", "Write-Output 'hi'");
                Assert.Equal(SyncStatus.Synchronized, created.SyncStatus);
                // A runbook that has not been published is in the New state.
                Assert.Equal(RunbookState.New, created.RunbookState);
                Assert.NotNull(created.CloudModifiedTime);

                // The stored copy is unchanged in the cloud, so listing hands back that same object.
                var listed = await cloud.Runbooks().List();
                Assert.Same(created, Assert.Single(listed));

                created.Description = "now described";
                // Both the description and the draft content are changed, and one Update call has
                // to carry both.
                created.Draft.Content = "Write-Output 'bye'";
                var updated = await cloud.Runbooks().Update(created);
                Assert.Equal("now described", updated.Description);
                // The draft content is read back by name, separately from the returned object.
                Assert.Equal("Write-Output 'bye'", await cloud.Runbooks().GetRunbookDraftContent("Hello-World"));

                await cloud.Runbooks().Delete(updated);
                // After deletion, Get by name gives null and the list is empty.
                Assert.Null(await cloud.Runbooks().Get("Hello-World"));
                Assert.Empty(await cloud.Runbooks().List());
            }
        }

        [Fact]
        public async Task DraftUploadedIsPublishedAndReadBack()
        {
            using (var cloud = new StandInAccount())
            {
                const string script = "param([string] $Name = 'world')\nWrite-Output \"Hello, $Name\"";
                var created = await cloud.CreateRunbook("Greet", script);

                // Publishing turns the uploaded draft into the published runbook.
                var published = await cloud.Runbooks().PublishRunbook(created);

                Assert.Equal(RunbookState.Published, published.RunbookState);
                // The published content is exactly the draft text, including its newline.
                Assert.Equal(script, published.Content.Value);
                // The single parameter, Name, is taken from the script's param block.
                Assert.Equal("Name", published.Parameters.Single().Id);
                Assert.Equal(script, await cloud.Runbooks().GetRunbookContent("Greet"));
                // A resource client built from the runbook identifier reads the same published
                // content as the collection client.
                var resourceClient = new AutomationRunbookResourceClient(cloud.Arm.GetAutomationRunbookResource(cloud.RunbookId("Greet")));
                Assert.Equal(script, await resourceClient.GetRunbookContent());
            }
        }
    }
}
