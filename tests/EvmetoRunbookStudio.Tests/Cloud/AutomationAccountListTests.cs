/*
 * Checks that listing the automation accounts of a subscription merges each one into the account
 * object already held in the local store. It does not produce a new object, and the cloud's
 * resource group and modified time are filled in on it.
 */
using System.Threading.Tasks;
using Azure.ResourceManager.Resources;
using Evmeto.RunbookStudio.Cloud.Core;
using Xunit;

namespace EvmetoRunbookStudio.Tests.Cloud
{
    public class AutomationAccountListTests
    {
        [Fact]
        public async Task AccountsOfTheSubscriptionAreMergedIntoTheirStoredCopies()
        {
            using (var cloud = new StandInAccount())
            {
                // A runbook is created through the account before the subscription is listed.
                await cloud.CreateRunbook("Touch", "Write-Output 'the account is in use'");
                // The account's ParentId is the subscription id, written in "D" (hyphenated) form
                // for the identifier.
                var subscription = cloud.Arm.GetSubscriptionResource(SubscriptionResource.CreateResourceIdentifier(cloud.Account.ParentId.ToString("D")));

                var accounts = await new SubscriptionResourceClient(subscription, cloud.Store).GetAutomationAccounts();

                // Assert.Same requires the listed account to be the stored instance, with the
                // fields below merged into it.
                Assert.Same(cloud.Account, Assert.Single(accounts));
                Assert.Equal("rg-runbooks", cloud.Account.ResourceGroupName);
                Assert.NotNull(cloud.Account.CloudModifiedTime);
            }
        }
    }
}
