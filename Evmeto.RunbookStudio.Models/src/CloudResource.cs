using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Sqo.Attributes;
using System;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// Extensions for CloudResource
    /// </summary>
    public static class CloudResourceEx
    {
        /// <summary>
        /// Checks if a resource has been modified in the cloud
        /// </summary>
        /// <param name="source">Object to check</param>
        /// <returns>True if the object has been modified in the cloud</returns>
        public static bool WasModifiedInCloud(this CloudResource source)
        {
            // A null source throws instead of returning false.
            return Ensure.Any.IsNotNull(source, nameof(source)).SyncStatus == SyncStatus.ModifiedInCloud;
        }
    }

    /// <summary>
    /// Base class for resources which can be synchronized between on-premises and cloud environments
    /// </summary>
    public abstract class CloudResource
    {
        /// <summary>
        /// Keeps the caller-supplied id. It starts as CreatedOnPrem with LocalModifiedTime set to
        /// now through TrimMilliseconds, as in the other constructors.
        /// </summary>
        protected CloudResource(Guid id, string name, Guid parentId)
        {
            Id = id;
            Name = name;
            ParentId = parentId;
            SyncStatus = SyncStatus.CreatedOnPrem;
            LocalModifiedTime = DateTimeOffset.UtcNow.TrimMilliseconds();
        }

        protected CloudResource(string name, Guid parentId)
        {
            Id = Guid.NewGuid();
            Name = name;
            ParentId = parentId;
            SyncStatus = SyncStatus.CreatedOnPrem;
            LocalModifiedTime = DateTimeOffset.UtcNow.TrimMilliseconds();
        }

        /// <summary>
        /// The copy gets a new Id and CreatedOnPrem, so it syncs as a separate new resource and
        /// does not alias the source's cloud object. Cloud times and StatusMessage are not carried
        /// over.
        /// </summary>
        protected CloudResource(CloudResource other)
        {
            Ensure.Any.IsNotNull(other, nameof(other));

            Id = Guid.NewGuid();
            Name = other.Name;
            ParentId = other.ParentId;
            Description = other.Description;
            SyncStatus = SyncStatus.CreatedOnPrem;
            LocalModifiedTime = DateTimeOffset.UtcNow.TrimMilliseconds();
        }

        /// <summary>
        /// Parameterless form. Id is Guid.Empty, LocalModifiedTime is null and SyncStatus is the
        /// enum default.
        /// </summary>
        protected CloudResource()
        {
            Id = Guid.Empty;
        }

        public int OID { get; set; }

        /// <summary>
        /// Unique GUID
        /// </summary>
        [Index, UniqueConstraint]
        public Guid Id { get; set; }

        /// <summary>
        /// GUID of the parent object
        /// </summary>
        [Index]
        public Guid ParentId { get; set; }

        /// <summary>
        /// Friendly name of the object
        /// </summary>
        [Text]
        public string Name { get; set; }

        /// <summary>
        /// Description
        /// </summary>
        [Text]
        public string Description { get; set; }

        /// <summary>
        /// Synchronization relationship between on-premises and cloud
        /// </summary>
        [Index]
        public SyncStatus SyncStatus { get; set; }

        /// <summary>
        /// Time the object was created in the cloud
        /// </summary>
        public DateTimeOffset? CloudCreationTime { get; set; }

        /// <summary>
        /// Last modified time in the cloud
        /// </summary>
        public DateTimeOffset? CloudModifiedTime { get; set; }

        /// <summary>
        /// Last modified time on the premises
        /// </summary>
        public DateTimeOffset? LocalModifiedTime { get; set; }

        /// <summary>
        /// Status message
        /// </summary>
        [Text]
        public string StatusMessage { get; set; }

        /// <summary>
        /// Default is a no-op, so visitors skip subclasses that do not override Accept.
        /// </summary>
        public virtual void Accept(ICloudResourceVisitor visitor)
        {
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
