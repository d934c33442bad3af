using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using System;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// Extensions for CloudResource
    /// </summary>
    public static class CloudResourceMixins
    {
        /// <summary>
        /// Checks if a CloudResource is owned by another CloudResource
        /// </summary>
        /// <param name="cloudResource">Potential owned object</param>
        /// <param name="parent">Potential owner object</param>
        public static bool IsOwnedBy(this CloudResource cloudResource, CloudResource parent)
        {
            EnsureArg.IsNotNull(cloudResource, nameof(cloudResource));
            EnsureArg.IsNotNull(parent, nameof(parent));

            // A child with a Guid.Empty ParentId also matches a parent whose Id was never
            // assigned.
            return cloudResource.ParentId == parent.Id;
        }

        /// <summary>
        /// Checks if a CloudResource owns another CloudResource
        /// </summary>
        /// <param name="cloudResource">Potential owner object</param>
        /// <param name="child">Potential owned object</param>
        public static bool IsOwner(this CloudResource cloudResource, CloudResource child)
        {
            EnsureArg.IsNotNull(cloudResource, nameof(cloudResource));
            EnsureArg.IsNotNull(child, nameof(child));

            // Mirror of IsOwnedBy with the roles swapped.
            return cloudResource.Id == child.ParentId;
        }

        /// <summary>
        /// Marks the object as synchronized
        /// </summary>
        public static T MarkAsSynchronized<T>(this T cloudResource) where T : CloudResource
        {
            // Clears StatusMessage but leaves LocalModifiedTime alone. Returns the same instance
            // so calls can be chained.
            EnsureArg.IsNotNull(cloudResource, nameof(cloudResource));

            cloudResource.StatusMessage = string.Empty;
            cloudResource.SyncStatus = SyncStatus.Synchronized;

            return cloudResource;
        }

        /// <summary>
        /// Marks the object as deleted on the premises - to cause the cloud object to be deleted on next sync
        /// </summary>
        public static void MarkAsRemovedOnPremises(this CloudResource cloudResource)
        {
            // Overrides any status, including CreatedOnPrem, and keeps StatusMessage.
            EnsureArg.IsNotNull(cloudResource, nameof(cloudResource));

            cloudResource.LocalModifiedTime = DateTimeOffset.UtcNow.TrimMilliseconds();
            cloudResource.SyncStatus = SyncStatus.DeletedOnPrem;
        }

        /// <summary>
        /// Marks the object as modified on the premises - to cause the cloud object to be updated on next sync
        /// </summary>
        public static void MarkAsModifiedOnPrem(this CloudResource cloudResource)
        {
            EnsureArg.IsNotNull(cloudResource, nameof(cloudResource));

            // A resource not yet created in the cloud stays CreatedOnPrem, so the next sync
            // creates it rather than updating an object the cloud does not have.
            if (cloudResource.SyncStatus != SyncStatus.CreatedOnPrem)
            {
                cloudResource.SyncStatus = SyncStatus.ModifiedOnPrem;
            }

            cloudResource.StatusMessage = string.Empty;
            cloudResource.LocalModifiedTime = DateTimeOffset.UtcNow.TrimMilliseconds();
        }

        /// <summary>
        /// Checks if the object is available to be used by runbooks - normal state, or pending sync
        /// </summary>
        public static bool IsAvailable(this CloudResource resource)
        {
            EnsureArg.IsNotNull(resource, nameof(resource));

            // DeletedOnPrem, ModifiedInCloud and every other status count as unavailable.
            return resource.SyncStatus == SyncStatus.Synchronized
                || resource.SyncStatus == SyncStatus.CreatedOnPrem
                || resource.SyncStatus == SyncStatus.ModifiedOnPrem;
        }
    }
}
