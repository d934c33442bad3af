/*
 * Test fixture that builds, per instance, a temporary database folder, an open database, a
 * CloudResourceStore loaded from it, and a new automation account stored in it. It also creates an
 * ArmClient. The helpers build identifiers from the account's ParentId, group and name, and hand
 * out clients bound to that account and store. CreateRunbook creates a runbook, stores the result
 * and can publish it. Dispose releases store, database and folder in the reverse order of
 * creation.
 */
using System;
using System.Threading.Tasks;
using Azure.Core;
using Azure.ResourceManager;
using Azure.ResourceManager.Automation;
using Evmeto.RunbookStudio.Cloud.Core;
using Evmeto.RunbookStudio.Database.Core;
using Evmeto.RunbookStudio.Models;
using EvmetoRunbookStudio.Tests.Database;

namespace EvmetoRunbookStudio.Tests.Cloud
{
    /// <summary>
    /// Behind the sign-in: an ArmClient made with the project's BearerTokenCredential, a fresh automation
    /// account of the Azure Automation stand-in, stored in a local store in a temporary folder.
    /// </summary>
    internal sealed class StandInAccount : IDisposable
    {
        private readonly TempDatabaseFolder _folder = new TempDatabaseFolder();
        private readonly ObjectDatabase _database;

        public StandInAccount()
        {
            // The database is opened first, because the store is built over it.
            _database = _folder.Open();
            Store = new CloudResourceStore(_database);
            // The load is waited on synchronously, since a constructor cannot await, so the store
            // is loaded before the account is stored.
            Store.LoadResourcesAsync().GetAwaiter().GetResult();
            // Each instance gets a new account named "aa-" plus the first 8 hex digits of a new
            // GUID, and a new GUID as ParentId, which the identifiers below use as the
            // subscription id.
            Account = new AutomationAccount("aa-" + Guid.NewGuid().ToString("N").Substring(0, 8), Guid.NewGuid())
            {
                ResourceGroupName = "rg-runbooks",
                Location = "westeurope",
            };
            Store.Store(Account);
            // The credential carries a fixed token string that expires one hour from now.
            Arm = new ArmClient(new BearerTokenCredential("no-sign-in", DateTimeOffset.UtcNow.AddHours(1)));
        }

        public CloudResourceStore Store { get; }

        public AutomationAccount Account { get; }

        public ArmClient Arm { get; }

        /// <summary>
        /// The subscription id goes into the identifier in "D" (hyphenated) GUID form.
        /// </summary>
        public ResourceIdentifier AccountId => AutomationAccountResource.CreateResourceIdentifier(Account.ParentId.ToString("D"), Account.ResourceGroupName, Account.Name);

        /// <summary>The account resource, as AutomationClientFactory.GetAutomationAccountResource builds it.</summary>
        public AutomationAccountResource Resource => Arm.GetAutomationAccountResource(AccountId);

        public ResourceIdentifier RunbookId(string name)
            => AutomationRunbookResource.CreateResourceIdentifier(Account.ParentId.ToString("D"), Account.ResourceGroupName, Account.Name, name);

        /// <summary>
        /// A new client is made on each call, all over the same account and store.
        /// </summary>
        public AutomationRunbookCollectionClient Runbooks() => new AutomationRunbookCollectionClient(Account, Resource.GetAutomationRunbooks(), Store);

        public async Task<RunbookAsset> CreateRunbook(string name, string content, bool publish = false)
        {
            var runbook = new RunbookAsset(name, Account.Id) { RunbookType = RunbookType.PowerShell, Description = "made by a test" };
            runbook.Draft.Content = content;
            var created = await Runbooks().Create(runbook);
            // The created runbook is stored locally before any publish, so later calls find it in
            // the store.
            Store.Store(created);
            return publish ? await Runbooks().PublishRunbook(created) : created;
        }

        public void Dispose()
        {
            // Disposal runs in the reverse order of creation: store, then database, then folder.
            Store.Dispose();
            _database.Dispose();
            _folder.Dispose();
        }
    }
}
