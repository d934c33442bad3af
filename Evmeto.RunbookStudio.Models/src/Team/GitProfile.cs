using System;

using Sqo.Attributes;

namespace Evmeto.RunbookStudio.Models.Team
{
    /// <summary>
    /// A committer identity (name and e-mail) under a profile name, stored in the object
    /// database. The profile named "Default" is the default one and cannot be deleted.
    /// </summary>
    public sealed class GitProfile
    {
        /// <summary>
        /// Name of the default profile.
        /// </summary>
        public const string DefaultProfileName = "Default";

        public GitProfile()
        {
        }

        public GitProfile(string profileName, string name, string email)
        {
            ProfileName = profileName;
            Name = name;
            Email = email;
        }

        public int OID { get; set; }

        [Text]
        public string ProfileName { get; set; }

        /// <summary>
        /// Author and committer name.
        /// </summary>
        [Text]
        public string Name { get; set; }

        [Text]
        public string Email { get; set; }

        /// <summary>
        /// True for the profile named "Default" (exact case).
        /// </summary>
        public bool IsDefault => string.Equals(ProfileName, DefaultProfileName, StringComparison.Ordinal);

        public override string ToString() => ProfileName;
    }
}
