using System;

using EnsureThat;

namespace Evmeto.RunbookStudio.Models.Team
{
    /// <summary>
    /// A repository listed by a hosting provider, offered for cloning.
    /// </summary>
    public sealed class GitRemoteRepository
    {
        public GitRemoteRepository(string name)
        {
            Name = Ensure.String.IsNotNullOrEmpty(name, nameof(name));
        }

        public string Name { get; }

        /// <summary>
        /// HTTPS clone address.
        /// </summary>
        public Uri HttpsUri { get; set; }

        /// <summary>
        /// Login of the owning user or organization, where the provider reports one.
        /// </summary>
        public string Owner { get; set; }

        public bool IsPrivate { get; set; }

        public bool IsFork { get; set; }

        public override string ToString() => Name;
    }
}
