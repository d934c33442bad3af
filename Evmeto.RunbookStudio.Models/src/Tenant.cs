using System;
using Sqo.Attributes;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// An Azure Active Directory tenant the user signs in to, with the application registration
    /// used for the sign-in.
    /// </summary>
    public sealed class Tenant
    {
        /// <summary>
        /// Gets or sets the object id given by the local database.
        /// </summary>
        public int OID { get; set; }

        /// <summary>
        /// Gets or sets the name the user gave the tenant; tenants are looked up by it.
        /// </summary>
        [Text]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the directory (tenant) id.
        /// </summary>
        public Guid DirectoryId { get; set; }

        /// <summary>
        /// Gets or sets the client id of the application used to sign in; null for the default one.
        /// </summary>
        public Guid? ApplicationId { get; set; }

        /// <summary>
        /// Gets or sets the redirect URI registered for the application.
        /// </summary>
        [Text]
        public string RedirectUri { get; set; }

        /// <inheritdoc />
        public override string ToString() => Name;
    }
}
