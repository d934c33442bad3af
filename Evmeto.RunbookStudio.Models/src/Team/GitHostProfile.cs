using Sqo.Attributes;

namespace Evmeto.RunbookStudio.Models.Team
{
    /// <summary>
    /// Credentials for a git hosting provider, stored in the object database. ProfileName is the
    /// provider's description (e.g. "Azure DevOps"); HostDomain selects the profile for a remote
    /// on that host. A personal access token is used in preference to a password.
    /// </summary>
    public sealed class GitHostProfile
    {
        public int OID { get; set; }

        [Text]
        public string ProfileName { get; set; }

        /// <summary>
        /// Host address, with or without scheme, e.g. "https://github.com".
        /// </summary>
        [Text]
        public string HostDomain { get; set; }

        [Text]
        public string UserName { get; set; }

        [Text]
        public string Email { get; set; }

        [Text]
        public string Password { get; set; }

        [Text]
        public string PersonalAccessToken { get; set; }

        /// <summary>
        /// The user's avatar image, base64 encoded; set once the provider has been connected.
        /// </summary>
        [Text]
        public string Avatar { get; set; }

        public override string ToString() => ProfileName;
    }
}
