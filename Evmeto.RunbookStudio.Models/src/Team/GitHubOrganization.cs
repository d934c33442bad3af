using EnsureThat;

namespace Evmeto.RunbookStudio.Models.Team
{
    /// <summary>
    /// A GitHub organization the signed-in user belongs to. Repositories are matched to it by
    /// <see cref="Login"/>, which is their owner.
    /// </summary>
    public sealed class GitHubOrganization
    {
        /// <param name="name">Display name; the login where the organization has no name.</param>
        public GitHubOrganization(string name)
        {
            Name = Ensure.String.IsNotNullOrEmpty(name, nameof(name));
        }

        public string Name { get; }

        public string Login { get; set; }

        public override string ToString() => Name;
    }
}
