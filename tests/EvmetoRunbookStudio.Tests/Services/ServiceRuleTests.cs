/*
 * Checks small service rules: resource identity by id, the description text of each
 * DuplicateHandling value, lookups over connections and connection types, ordering accounts by
 * name, formatting of resource messages, and the exception types used for file failures.
 */
using System;
using System.Linq;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Services.Core;
using Evmeto.RunbookStudio.Services.Extensions;
using Xunit;

namespace EvmetoRunbookStudio.Tests.Services
{
    public class ServiceRuleTests
    {
        [Fact]
        public void ResourcesAreTheSameWhenTheirIdsAre()
        {
            var id = Guid.NewGuid();
            // CloudResourceComparer looks only at Id. Names and parent ids may differ and the
            // resources still count as equal, with equal hash codes.
            var comparer = new CloudResourceComparer();
            var local = new Subscription(id, "Local name", Guid.NewGuid());
            var cloud = new Subscription(id, "Cloud name", Guid.NewGuid());

            Assert.True(comparer.Equals(local, cloud));
            Assert.Equal(comparer.GetHashCode(local), comparer.GetHashCode(cloud));
            // The same name and parent with a different id is not equal.
            Assert.False(comparer.Equals(local, new Subscription(Guid.NewGuid(), "Local name", local.ParentId)));
            Assert.Single(new[] { local, cloud }.Distinct(comparer));
            // A null resource hashes to 0.
            Assert.Equal(0, comparer.GetHashCode(null));
        }

        [Fact]
        public void DuplicateHandlingIsShownByItsDescription()
        {
            // Enum.GetValues returns the values sorted by their numbers, so the descriptions are
            // expected in that order.
            Assert.Equal(new[] { "Ignore", "Overwrite", "New name" },
                Enum.GetValues(typeof(DuplicateHandling)).Cast<DuplicateHandling>().Select(x => x.GetDescription()));
        }

        [Fact]
        public void ConnectionsAreFoundByIdAndTypesByNameIgnoringCase()
        {
            var first = new SmartConnection { Id = Guid.NewGuid(), Name = "First" };
            var connections = new[] { first, new SmartConnection { Id = Guid.NewGuid(), Name = "Second" } };
            var types = new[] { new ConnectionType { ConnectionTypeName = "VmwareConnection" } };

            // FindById returns the same instance, or null when no connection has that id. Contains
            // also matches by id.
            Assert.Same(first, connections.FindById(first.Id));
            Assert.Null(connections.FindById(Guid.NewGuid()));
            Assert.True(connections.Contains(first.Id));
            // Connection type names are matched ignoring case.
            Assert.Same(types[0], types.FindByName("vmwareconnection"));
        }

        [Fact]
        public void AccountsAreOrderedByName()
        {
            var parent = Guid.NewGuid();
            var accounts = new[] { new AutomationAccount("b-account", parent), new AutomationAccount("a-account", parent) };

            // OrderByName sorts by Name, so a-account comes first.
            Assert.Equal(new[] { "a-account", "b-account" }, accounts.OrderByName().Select(x => x.Name));
        }

        [Fact]
        public void AzureServiceMessagesAreEmbedded()
        {
            // The format takes the resource name, the account name and the error text in that
            // order, and only the resource name is quoted.
            Assert.Equal("Failed to upload 'rb' to Automation account aa. boom",
                Resources.UploadAutomationResourceError.FormatWith("rb", "aa", "boom"));
            Assert.False(string.IsNullOrEmpty(Resources.ActiveTenantRequired));
        }

        [Fact]
        public void FailuresOfFilesAreServiceExceptions()
        {
            var inner = new System.IO.IOException("disk");
            var e = new FileServiceException("copy failed", inner);

            // FileServiceException can be used as both the service exception and the common base
            // exception, and it keeps the exception it wraps.
            Assert.IsAssignableFrom<RunbookStudioServiceException>(e);
            Assert.IsAssignableFrom<Evmeto.RunbookStudio.Common.Exceptions.RunbookStudioException>(e);
            Assert.Same(inner, e.InnerException);
        }
    }
}
