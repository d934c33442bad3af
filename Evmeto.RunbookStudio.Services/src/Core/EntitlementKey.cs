/*
 * A key made of module, subscription and tenant ids that compares by all three Guids, so it works
 * as a dictionary or set key. The Subscription constructor takes the tenant id from the
 * subscription's ParentId.
 */
using System;
using EnsureThat;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Services.Core
{
    internal sealed class EntitlementKey : IEquatable<EntitlementKey>
    {
        public EntitlementKey(Guid moduleId, Guid subscriptionId, Guid tenantId)
        {
            ModuleId = moduleId;
            SubscriptionId = subscriptionId;
            TenantId = tenantId;
        }

        public EntitlementKey(Guid moduleId, Subscription subscription)
        {
            // A null subscription fails here, before any of its properties is read.
            Ensure.Any.IsNotNull(subscription, nameof(subscription));
            
            SubscriptionId = subscription.Id;
            TenantId = subscription.ParentId;
            ModuleId = moduleId;
        }

        public Guid ModuleId { get; }
        public Guid SubscriptionId { get; }
        public Guid TenantId { get; }

        public bool Equals(EntitlementKey other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Static object.Equals boxes each Guid and compares by value, so two separate
            // instances built from equal ids are equal.
            return Equals(ModuleId, other.ModuleId) && Equals(SubscriptionId, other.SubscriptionId) && Equals(TenantId, other.TenantId);
        }

        public override bool Equals(object other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(this, other)) return true;
            if (!(other is EntitlementKey key)) return false;
            return Equals(key);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = ModuleId.GetHashCode();
                // Multiplying by 397 before each XOR makes field order count, so swapped ids
                // usually hash differently. Inside unchecked the product wraps instead of
                // throwing.
                hashCode = (hashCode * 397) ^ SubscriptionId.GetHashCode();
                hashCode = (hashCode * 397) ^ TenantId.GetHashCode();
                return hashCode;
            }
        }

        public static bool operator ==(EntitlementKey left, EntitlementKey right)
        {
            // object.Equals gives true when both sides are null and false when only one is.
            // Otherwise it calls the overridden Equals(object).
            return Equals(left, right);
        }

        public static bool operator !=(EntitlementKey left, EntitlementKey right)
        {
            return !Equals(left, right);
        }
    }
}
