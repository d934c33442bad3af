/*
 * Tests CloudResourceStore over a database in a temporary folder. The first test stores, replaces
 * and removes resources, then reopens the folder and checks what comes back. It checks the stored
 * values, that each id maps to one object, lookups by parent, tenant and case-insensitive name,
 * and that FindById filters by type. The second test subscribes to account changes and checks that
 * exactly one Add, one Update and one Remove are reported, in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DynamicData;
using Evmeto.RunbookStudio.Database.Core;
using Evmeto.RunbookStudio.Models;
using Xunit;

namespace EvmetoRunbookStudio.Tests.Database
{
    public class CloudResourceStoreTests
    {
        [Fact]
        public async Task ResourcesStoredBeforeARestartAreLoadedAgainAsTheirOwnTypes()
        {
            using (var folder = new TempDatabaseFolder())
            {
                var subscription = new Subscription { Id = Guid.NewGuid(), Name = "Production", ParentId = Guid.NewGuid() };
                // The subscription is managed by "Contoso", which is looked up later by tenant
                // name.
                subscription.ManagedBy.Add("Contoso");
                var account = new AutomationAccount("ops-automation", subscription.Id) { Location = "westeurope" };
                // Both worker groups are children of the account by its id.
                var workers = new HybridWorkerGroup("on-prem", account.Id);
                var retired = new HybridWorkerGroup("retired", account.Id);

                using (var database = folder.Open())
                using (var store = new CloudResourceStore(database))
                {
                    await store.LoadResourcesAsync();
                    store.Store(subscription);
                    store.Store(account);
                    store.Store(workers);
                    store.Store(retired);
                    // A separate object with the account's Id replaces the stored one, so its
                    // Location, northeurope, must be what survives the restart.
                    store.Store(new AutomationAccount { Id = account.Id, Name = "ops-automation", ParentId = subscription.Id, Location = "northeurope" });
                    // The removal has to persist too, leaving only "on-prem" under the account.
                    store.Remove(retired);
                }

                // Opening the same folder again stands for a restart of the application.
                using (var database = folder.Open())
                using (var store = new CloudResourceStore(database))
                {
                    await store.LoadResourcesAsync();

                    Assert.Equal("northeurope", store.FindById<AutomationAccount>(account.Id).Location);
                    Assert.Equal(new[] { "on-prem" }, store.FindChildren<HybridWorkerGroup>(account.Id).Select(x => x.Name));
                    // LocalModifiedTime comes back unchanged, so it is saved with the resource and
                    // not reset on load.
                    Assert.Equal(workers.LocalModifiedTime, store.FindById<HybridWorkerGroup>(workers.Id).LocalModifiedTime);
                    // The account found by id and the one listed under the subscription are the
                    // same instance.
                    Assert.Same(store.FindById<AutomationAccount>(account.Id), store.ListAutomationAccounts(subscription).Single());
                    Assert.Equal("Production", store.FindSubscriptionsManagedBy(new Tenant { Name = "Contoso" }).Single().Name);
                    // The name lookup ignores case: "ON-PREM" finds "on-prem".
                    Assert.True(store.TryFindChildByName(account.Id, "ON-PREM", out HybridWorkerGroup found));
                    // A name already used under the same parent is not unique.
                    Assert.False(store.IsNameUnique<HybridWorkerGroup>(account.Id, found.Name));
                    // The id exists, but as an AutomationAccount, so looking it up as a
                    // Subscription gives null.
                    Assert.Null(store.FindById<Subscription>(account.Id));
                }
            }
        }

        [Fact]
        public async Task ASubscriberSeesResourcesAddedUpdatedAndRemoved()
        {
            using (var folder = new TempDatabaseFolder())
            using (var database = folder.Open())
            using (var store = new CloudResourceStore(database))
            {
                var changes = new List<Change<CloudResource, Guid>>();
                // Only AutomationAccount changes pass the filter, so storing the subscription adds
                // nothing.
                using (store.Connect(x => x is AutomationAccount).Subscribe(changeSet => changes.AddRange(changeSet)))
                {
                    var subscriptionId = Guid.NewGuid();
                    var account = new AutomationAccount("ops-automation", subscriptionId);
                    store.Store(new Subscription { Id = subscriptionId, Name = "Production" });
                    store.Store(account);
                    // Storing the same account a second time is reported as an Update, not a
                    // second Add.
                    store.Store(account);
                    store.RemoveAll(new CloudResource[] { account });
                    // Reloading after the removal reports nothing more, because the removed
                    // account does not come back.
                    await store.LoadResourcesAsync();
                }

                Assert.Equal(new[] { ChangeReason.Add, ChangeReason.Update, ChangeReason.Remove }, changes.Select(x => x.Reason).ToArray());
                // Every change, the Remove included, carries the account as Current.
                Assert.All(changes, x => Assert.Equal("ops-automation", x.Current.Name));
            }
        }
    }
}
