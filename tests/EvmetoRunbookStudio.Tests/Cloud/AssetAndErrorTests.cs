using System.Threading.Tasks;
using Azure;
using Azure.ResourceManager.Automation;
using EnsureThat;
using Evmeto.RunbookStudio.Cloud;
using Evmeto.RunbookStudio.Cloud.Core;
using Evmeto.RunbookStudio.Models;
using Xunit;

namespace EvmetoRunbookStudio.Tests.Cloud
{
    public class AssetAndErrorTests
    {
        [Fact]
        public async Task VariableIsCreatedListedFromTheLocalStoreUpdatedAndDeleted()
        {
            using (var cloud = new StandInAccount())
            {
                var client = new AutomationVariableCollectionClient(cloud.Account, cloud.Resource.GetAutomationVariables(), cloud.Store);

                var created = await client.Create(new VariableAsset("Greeting", cloud.Account.Id) { Value = "\"hello\"", Description = "first" });
                // The created variable is put in the local store before listing, and List must
                // then return that very object, not an equal copy.
                cloud.Store.Store(created);
                Assert.Equal(SyncStatus.Synchronized, created.SyncStatus);
                Assert.Same(created, Assert.Single(await client.List()));

                created.Value = "\"goodbye\"";
                await client.Update(created);
                // A second client, built the same way, reads the value back, so the check does not
                // rest on state held by the first client.
                Assert.Equal("\"goodbye\"", (await new AutomationVariableCollectionClient(cloud.Account, cloud.Resource.GetAutomationVariables(), cloud.Store).Get("Greeting")).Value);

                await client.Delete(created);
                // After deletion both lookups agree: Get by name gives null and the list is empty.
                Assert.Null(await client.Get("Greeting"));
                Assert.Empty(await client.List());
            }
        }

        [Fact]
        public void ResourceWithoutDataIsAnEmptyResponse()
        {
            using (var cloud = new StandInAccount())
            {
                // cloud.Resource is built from an identifier only and never fetched, so it carries
                // no data and HasData must throw.
                var error = Assert.Throws<CloudOperationException>(() => Ensure.Any.HasData(cloud.Resource));
                Assert.Equal(EnsureExtensions.EmptyResponseException().Message, error.Message);
            }
        }

        [Fact]
        public async Task MissingResourceIsNullOnGetAndAWrapped404Elsewhere()
        {
            using (var cloud = new StandInAccount())
            {
                var runbooks = cloud.Runbooks();

                Assert.Null(await runbooks.Get("Nowhere"));
                // Deleting a runbook that does not exist is expected to finish without throwing.
                await runbooks.Delete(new RunbookAsset("Nowhere", cloud.Account.Id));
                var error = await Assert.ThrowsAsync<CloudOperationException>(() => runbooks.GetRunbookContent("Nowhere"));
                // The service's RequestFailedException is kept as the inner exception, with its
                // 404 status intact.
                Assert.Equal(404, Assert.IsType<RequestFailedException>(error.InnerException).Status);
            }
        }
    }
}
