/*
 * Checks the object database across reopenings of one temporary folder. Objects stored in one
 * session are read back in the next. A dropped type leaves no trace in the type list or in what
 * CloudResourceStore loads. A type layout whose stored field list lacks _tags is caught by the
 * check in HasRunbookAssetsWithoutTags. Each using block disposes its database before the next one
 * opens on the same folder, and removing or re-storing objects that do not match what is stored
 * ends in RunbookStudioDatabaseException.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Database.Core;
using Evmeto.RunbookStudio.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EvmetoRunbookStudio.Tests.Database
{
    public class ObjectDatabaseTests
    {
        [Fact]
        public async Task RunbookAssetsStoredWithTheirTagsAreKeptAndADroppedTypeIsGone()
        {
            using (var folder = new TempDatabaseFolder())
            {
                // One account id is the parent of both objects, so the store can later be asked
                // for the children of each type under it.
                var accountId = Guid.NewGuid();
                using (var database = folder.Open())
                {
                    database.StoreObject(new RunbookAsset("Restart-Vm", accountId));
                    database.StoreObject(new HybridWorkerGroup("on-prem", accountId));
                }

                using (var database = folder.Open())
                {
                    // False here means the RunbookAsset type was stored with a _tags field, since
                    // the helper returns true only when the type exists and lacks that field.
                    Assert.False(await HasRunbookAssetsWithoutTags(database));
                    // The query goes through the base type CloudResource and is narrowed with
                    // OfType, so the asset is found among all stored cloud resources.
                    Assert.Equal("Restart-Vm", database.FindAll<CloudResource>().OfType<RunbookAsset>().Single().Name);

                    // The type is dropped in the second session so that the third session shows
                    // what survives a reopen.
                    await database.DropType<RunbookAsset>();
                }

                using (var database = folder.Open())
                using (var store = new CloudResourceStore(database))
                {
                    // The store is loaded before FindChildren is asked. The asserts then show that
                    // the dropped type yields no children while the other type still loads.
                    await store.LoadResourcesAsync();

                    // Type names are matched by prefix with ordinal comparison, as in the helper,
                    // so any stored name that begins with the full type name counts.
                    Assert.DoesNotContain(await database.GetObjectTypes(), x => x.Name.StartsWith(typeof(RunbookAsset).FullName, StringComparison.Ordinal));
                    Assert.Empty(store.FindChildren<RunbookAsset>(accountId));
                    Assert.Equal("on-prem", store.FindChildren<HybridWorkerGroup>(accountId).Single().Name);
                }
            }
        }

        [Fact]
        public async Task RunbookAssetsStoredWithoutTagsAreFoundByTheStartupCheck()
        {
            using (var folder = new TempDatabaseFolder())
            {
                using (var database = folder.Open())
                {
                    database.StoreObject(new RunbookAsset("Restart-Vm", Guid.NewGuid()));
                }

                // Rewrites the stored layout as an earlier version of the program left it.
                var typeFile = Directory.GetFiles(folder.Path, "type.json", SearchOption.AllDirectories)
                                        .Single(x => x.Contains(typeof(RunbookAsset).FullName));
                // Removing the _tags entry from the Fields object of type.json leaves the stored
                // layout without that field, which the next open must report.
                var layout = JObject.Parse(File.ReadAllText(typeFile));
                ((JObject) layout["Fields"]).Remove("_tags");
                File.WriteAllText(typeFile, layout.ToString());

                using (var database = folder.Open())
                {
                    Assert.True(await HasRunbookAssetsWithoutTags(database));
                }
            }
        }

        [Fact]
        public void RemovingAnObjectThatIsNotStoredThrowsADatabaseError()
        {
            using (var folder = new TempDatabaseFolder())
            using (var database = folder.Open())
            {
                var stored = new HybridWorkerGroup("on-prem", Guid.NewGuid());
                database.StoreObject(stored);

                // This object has the same name and parent as the stored one but is a separate
                // instance, and removing it throws.
                Assert.Throws<RunbookStudioDatabaseException>(() => database.RemoveObject(new HybridWorkerGroup("on-prem", stored.ParentId)));
                // Storing a second object under an Id already stored also throws, and the next
                // assert shows the first object keeps its name.
                Assert.Throws<RunbookStudioDatabaseException>(() => database.StoreObject(new HybridWorkerGroup("copy", stored.ParentId) { Id = stored.Id }));
                Assert.Equal("on-prem", database.FindFirstOrDefault<HybridWorkerGroup>(x => x.Id == stored.Id).Name);
            }
        }

        /// <summary>
        /// The check AppBootstrapper makes before loading the cloud resources.
        /// </summary>
        private static async Task<bool> HasRunbookAssetsWithoutTags(ObjectDatabase database)
        {
            DatabaseObjectType runbookAssetType = (await database.GetObjectTypes())
                .FirstOrDefault(x => x.Name.StartsWith(typeof(RunbookAsset).FullName, StringComparison.Ordinal));

            // Comparing with false makes a missing type count as no problem. When the type is
            // null, ?. yields null, and null == false is false, so only a found type without _tags
            // gives true.
            return runbookAssetType?.Fields.ContainsKey("_tags") == false;
        }
    }
}
