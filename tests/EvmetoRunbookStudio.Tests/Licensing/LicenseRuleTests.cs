/*
 * Tests the extension rules that judge a RunbookStudioLicense, built in memory with dates relative
 * to today, and tests the equality of EntitlementKey. Expiry is measured against today, and an
 * evaluation licence ends at the earlier of its two dates. Warnings start five days out for
 * evaluation and thirty days out for a client licence. A null licence counts as expired, is named
 * Invalid and is never warned about. EntitlementKey equals another key only when the module,
 * subscription and tenant ids all match.
 */
using System;
using Evmeto.Management.Common.Licensing.Model;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services.Core;
using Xunit;

namespace EvmetoRunbookStudio.Tests.Licensing
{
    /// <summary>
    /// The rules that judge a licence once read; the licence objects here are built in memory and never
    /// pass a validator.
    /// </summary>
    public class RunbookStudioLicenseExtensionsTests
    {
        /// <summary>
        /// A null day count leaves the matching date unset. A daysToExpiry of 3 sets the expiry
        /// date to today plus three days.
        /// </summary>
        private static RunbookStudioLicense License(RunbookStudioLicenseType type, int? daysToExpiry, int? daysToEvaluationEnd = null) =>
            new RunbookStudioLicense
            {
                Type = type,
                ExpiryDate = daysToExpiry.HasValue ? DateTime.Today.AddDays(daysToExpiry.Value) : (DateTime?)null,
                EvaluationPeriodExpiryDate = daysToEvaluationEnd.HasValue ? DateTime.Today.AddDays(daysToEvaluationEnd.Value) : (DateTime?)null
            };

        [Fact]
        public void EvaluationEndsAtTheEarlierOfItsTwoDates()
        {
            // An Eval licence with expiry in 40 days and an evaluation end in 3 days resolves to
            // today+3. The same dates on a Client licence give today+40, so the Client type
            // ignores the evaluation date.
            Assert.Equal(DateTime.Today.AddDays(3), License(RunbookStudioLicenseType.Eval, 40, 3).GetLeastExpirationDate());
            Assert.Equal(DateTime.Today.AddDays(40), License(RunbookStudioLicenseType.Client, 40, 3).GetLeastExpirationDate());
            Assert.Null(((RunbookStudioLicense)null).GetLeastExpirationDate());
        }

        [Fact]
        public void ExpiryAndDaysRemaining()
        {
            Assert.True(((RunbookStudioLicense)null).IsExpired());
            Assert.True(License(RunbookStudioLicenseType.Client, -1).IsExpired());
            // An expiry of today is not yet expired, so only a date before today counts, as the -1
            // case shows.
            Assert.False(License(RunbookStudioLicenseType.Client, 0).IsExpired());
            // A Site licence without an expiry date is not expired and reports 0 days remaining.
            Assert.False(License(RunbookStudioLicenseType.Site, null).IsExpired());

            Assert.Equal(1, License(RunbookStudioLicenseType.Client, 1).GetDaysRemaining());
            Assert.Equal(-2, License(RunbookStudioLicenseType.Client, -2).GetDaysRemaining());
            Assert.Equal(0, License(RunbookStudioLicenseType.Site, null).GetDaysRemaining());
        }

        [Fact]
        public void EvaluationWarnsFromFiveDaysOthersFromThirty()
        {
            // Eval warns at 5 days but not at 6, and Client warns at 30 but not at 31, so both
            // thresholds are inclusive.
            Assert.True(License(RunbookStudioLicenseType.Eval, 5, 5).IsNearingExpiry());
            Assert.False(License(RunbookStudioLicenseType.Eval, 6, 6).IsNearingExpiry());
            Assert.True(License(RunbookStudioLicenseType.Client, 30).IsNearingExpiry());
            Assert.False(License(RunbookStudioLicenseType.Client, 31).IsNearingExpiry());
            // A licence that expired 3 days ago also warns, so the warning has no lower bound.
            Assert.True(License(RunbookStudioLicenseType.Client, -3).IsNearingExpiry());
            Assert.False(((RunbookStudioLicense)null).IsNearingExpiry());
        }

        [Fact]
        public void TypeNamesAndFreeVersion()
        {
            Assert.Equal("Evaluation", License(RunbookStudioLicenseType.Eval, 1).GetLicenseTypeName());
            Assert.Equal("Server (Starter)", License(RunbookStudioLicenseType.ServerStandard, 1).GetLicenseTypeName());
            Assert.Equal("Server (Professional)", License(RunbookStudioLicenseType.ServerEnterprise, 1).GetLicenseTypeName());
            Assert.Equal("Invalid", ((RunbookStudioLicense)null).GetLicenseTypeName());
            // ServerStandard, shown as Server (Starter), is the free version, and Client is not.
            Assert.True(License(RunbookStudioLicenseType.ServerStandard, 1).IsFreeVersion());
            Assert.False(License(RunbookStudioLicenseType.Client, 1).IsFreeVersion());
        }
    }

    public class EntitlementKeyTests
    {
        [Fact]
        public void KeysAreEqualWhenAllThreeIdsMatch()
        {
            Guid module = Guid.NewGuid(), subscription = Guid.NewGuid(), tenant = Guid.NewGuid();
            var key = new EntitlementKey(module, subscription, tenant);

            // Equals and the == operator both compare by value, and equal keys give equal hash
            // codes, which any hashed lookup on EntitlementKey relies on.
            Assert.Equal(key, new EntitlementKey(module, subscription, tenant));
            Assert.True(key == new EntitlementKey(module, subscription, tenant));
            Assert.Equal(key.GetHashCode(), new EntitlementKey(module, subscription, tenant).GetHashCode());
            Assert.NotEqual(key, new EntitlementKey(module, subscription, Guid.NewGuid()));
            // The operators accept null on either side.
            Assert.True(key != null);
            Assert.True((EntitlementKey)null == null);
        }

        [Fact]
        public void SubscriptionGivesItsIdAndItsParentAsTenant()
        {
            var subscription = new Subscription(Guid.NewGuid(), "Production", Guid.NewGuid());
            var module = Guid.NewGuid();

            var key = new EntitlementKey(module, subscription);

            // The Subscription overload uses the subscription's Id as the subscription id and its
            // ParentId as the tenant id. A null subscription throws ArgumentNullException.
            Assert.Equal(new EntitlementKey(module, subscription.Id, subscription.ParentId), key);
            Assert.Throws<ArgumentNullException>(() => new EntitlementKey(module, null));
        }
    }
}
