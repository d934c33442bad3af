using System;
using System.Collections.Generic;

namespace Evmeto.RunbookStudio.Models.Licensing
{
    /// <summary>
    /// The licence of an integration module, read from a licence file.
    /// </summary>
    public sealed class SmartModuleLicense
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SmartModuleLicense"/> class.
        /// </summary>
        /// <param name="moduleId">The id of the licensed module.</param>
        public SmartModuleLicense(Guid moduleId)
        {
            ModuleId = moduleId;
        }

        /// <summary>
        /// Gets the id of the licensed module.
        /// </summary>
        public Guid ModuleId { get; }

        /// <summary>
        /// Gets or sets the name of the licensed module.
        /// </summary>
        public string ModuleName { get; set; }

        /// <summary>
        /// Gets or sets the licence type.
        /// </summary>
        public SmartModuleLicenseType LicenseType { get; set; }

        /// <summary>
        /// Gets or sets the time the licence expires; null when it never does.
        /// </summary>
        public DateTime? ExpiryTime { get; set; }

        /// <summary>
        /// Gets or sets the directory ids of the licensed tenants.
        /// </summary>
        public IList<Guid> Tenants { get; set; } = new List<Guid>();

        /// <summary>
        /// Gets or sets the ids of the licensed subscriptions.
        /// </summary>
        public IList<Guid> Subscriptions { get; set; } = new List<Guid>();

        /// <inheritdoc />
        public override string ToString() => ModuleName;
    }
}
