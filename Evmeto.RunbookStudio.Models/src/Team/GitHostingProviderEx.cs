using Evmeto.RunbookStudio.Common.Extensions;

namespace Evmeto.RunbookStudio.Models.Team
{
    /// <summary>
    /// Extensions for <see cref="GitProvider"/>.
    /// </summary>
    public static class GitHostingProviderEx
    {
        /// <summary>
        /// A new, unauthenticated host profile for the provider: named by the provider's
        /// description, which is the name its stored credentials are looked up by, with the public
        /// host's address for hosted services and an empty one for self-managed servers (GitHub
        /// Enterprise included), whose address the user enters.
        /// </summary>
        public static GitHostProfile CreateDefaultProfile(this GitProvider provider)
        {
            return new GitHostProfile
            {
                ProfileName = provider.GetDescription(),
                HostDomain = GetDefaultHostDomain(provider)
            };
        }

        private static string GetDefaultHostDomain(GitProvider provider)
        {
            switch (provider)
            {
                case GitProvider.AzureDevOps: return "https://dev.azure.com";
                case GitProvider.GitHub: return "https://github.com";
                case GitProvider.GitLab: return "https://gitlab.com";
                case GitProvider.Bitbucket: return "https://bitbucket.org";
                default: return string.Empty;
            }
        }
    }
}
