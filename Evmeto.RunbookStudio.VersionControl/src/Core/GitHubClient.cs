/*
 * Wraps Octokit for one host profile. Connect fills the profile's user name, email and avatar from
 * the authenticated user. The list methods map GitHub repositories and organizations into the
 * app's own models. Every call builds a fresh Octokit client from the profile through
 * CreateClient. Octokit's AuthorizationException is rewrapped as VersionControlException with the
 * original message, and other exceptions pass through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models.Team;
using Octokit;

namespace Evmeto.RunbookStudio.VersionControl.Core
{
    public sealed class GitHubClient : IGitHubClient
    {
        /// <summary>
        /// Octokit's client constructor takes a product header, and this one names the application
        /// in each request.
        /// </summary>
        public static readonly ProductHeaderValue ProductHeader = new ProductHeaderValue("RunbookStudio");

        public GitHubClient(GitHostProfile profile)
        {
            // The profile is kept by reference, so Connect writes the user's details into the same
            // object that the caller holds.
            Ensure.Any.IsNotNull(profile, nameof(profile));

            Profile = profile;
        }

        public GitHostProfile Profile { get; }

    public async Task<GitHostProfile> Connect()
        {
            try
            {
                var currentUser = await CreateClient().User.Current();
                // The avatar URL must be absolute or the Uri constructor throws; the downloaded
                // image comes back as a string from GetAvatarData.
                var avatarData = await GetAvatarData(new System.Uri(currentUser.AvatarUrl, UriKind.Absolute));

                Profile.Avatar = avatarData;
                Profile.UserName = currentUser.Login;
                Profile.Email = currentUser.Email;

                // Returns the same profile instance it was given, now updated, not a copy.
                return Profile;
            }
            catch (AuthorizationException ex)
            {
                throw new VersionControlException("Failed to connect to GitHub. " + ex.Message);
            }
        }

        public async Task<List<GitRemoteRepository>> GetAllRepositories()
        {
            try
            {
                var repositories = await CreateClient().Repository.GetAllForCurrent();
                return repositories.Select(CreateRepository).ToList();
            }
            catch (AuthorizationException ex)
            {
                throw new VersionControlException("Failed to retrieve repositories for " + Profile.UserName + ". " + ex.Message);
            }
        }

        public async Task<List<GitHubOrganization>> GetOrganizationsForUser()
        {
            try
            {
                var organizations = await CreateClient().Organization.GetAllForCurrent();

                var hostOrganizations = new List<GitHubOrganization>();

                foreach (var org in organizations)
                {
                    hostOrganizations.Add(CreateOrganization(org));
                }

                return hostOrganizations;
            }
            catch (AuthorizationException ex)
            {
                throw new VersionControlException("Failed to retrieve organizations for " + Profile.UserName + ". " + ex.Message);
            }
        }

        public async Task<List<GitRemoteRepository>> GetRepositoriesForOrginization(string organization)
        {
            try
            {
                // The organization is the login that GitHub uses in its URLs, such as the Login
                // that CreateOrganization copies, not the display name.
                var apiRepos = await CreateClient().Repository.GetAllForOrg(organization);
                var repos = new List<GitRemoteRepository>();

                foreach (var repo in apiRepos)
                {
                    repos.Add(CreateRepository(repo));
                }

                return repos;
            }
            catch (AuthorizationException ex)
            {
                throw new VersionControlException("Failed to retrieve repositories for " + organization + ". " + ex.Message);
            }
        }

        public async Task<List<GitRemoteRepository>> GetRepositoriesForUser()
        {
            try
            {
                // Uses Profile.UserName as the owner login, which Connect sets from the current
                // user's Login.
                var apiRepos = await CreateClient().Repository.GetAllForUser(Profile.UserName);
                var repos = new List<GitRemoteRepository>();

                foreach (var repo in apiRepos)
                {
                    repos.Add(CreateRepository(repo));
                }

                return repos;
            }
            catch (AuthorizationException ex)
            {
                throw new VersionControlException("Failed to retrieve repositories for " + Profile.UserName + ". " + ex.Message);
            }
        }

        /// <summary>
        /// A new Octokit client is built per call, so a changed token takes effect on the next
        /// request. It talks to the profile's host (a GitHub Enterprise server), or to github.com
        /// when the profile names none; Octokit maps github.com to its API host.
        /// </summary>
        private Octokit.GitHubClient CreateClient() =>
            new Octokit.GitHubClient(ProductHeader, Profile.HostDomain.IsNullOrEmpty() ? Octokit.GitHubClient.GitHubApiUrl : new UriBuilder(Profile.HostDomain).Uri)
            {
                Credentials = new Credentials(Profile.PersonalAccessToken)
            };

        /// <summary>
        /// An organization without a display name falls back to its login. Example: Name null and
        /// Login "team-x" give "team-x" as the name and as the Login.
        /// </summary>
        private static GitHubOrganization CreateOrganization(Organization source) => new GitHubOrganization(source.Name ?? source.Login)
        {
            Login = source.Login
        };

        /// <summary>
        /// Only the HTTPS clone URL is kept, and it must be absolute; Owner stays null when Octokit
        /// reports no owner.
        /// </summary>
        private static GitRemoteRepository CreateRepository(Repository source) => new GitRemoteRepository(source.Name)
        {
            HttpsUri = new System.Uri(source.CloneUrl, UriKind.Absolute),
            IsPrivate = source.Private,
            IsFork = source.Fork,
            Owner = source.Owner?.Login,
        };

        /// <summary>
        /// Uses one WebClient per call, disposed after the download. The bytes are returned through
        /// ToBase64String so the profile can hold them as a string.
        /// </summary>
        private static async Task<string> GetAvatarData(System.Uri uri)
        {
            using (var client = new WebClient())
            {
                var data = await client.DownloadDataTaskAsync(uri);
                return data.ToBase64String();
            }
        }
    }
}
