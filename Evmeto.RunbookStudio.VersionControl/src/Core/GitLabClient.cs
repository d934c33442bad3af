/*
 * Connects to a GitLab server and lists the projects the user belongs to, using RestSharp for
 * requests and Json.NET for responses. CreateRestClient builds a new client for each operation
 * from the profile's HostDomain and token. Connect fills the shared profile's email, user name and
 * avatar. GetAllRepositories runs through GetObjects, which follows GitLab's page headers to the
 * last page. Failed responses become VersionControlException, through CheckResponse or through
 * Connect's own status check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models.Team;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Authenticators;

namespace Evmeto.RunbookStudio.VersionControl.Core
{
    /// <summary>
    /// Talks to the GitLab REST API v4 on the profile's host, sending the profile's personal access
    /// token as a bearer token.
    /// </summary>
    public class GitLabClient : IGitHostClient
    {
        private readonly GitHostProfile _profile;

        public GitLabClient(GitHostProfile profile)
        {
            // The profile is kept by reference, and Connect writes the user's details back into
            // it.
            _profile = profile;
        }

        public async Task<GitHostProfile> Connect()
        {
            try
            {
                var client = CreateRestClient();

                // https://docs.gitlab.com/api/users/
                var request = new RestRequest("user", Method.Get);

                var response = await client.ExecuteGetAsync(request);

                // A non-success status throws here, before the body is parsed, so an error payload
                // is never read as a user.
                if (!response.IsSuccessful)
                {
                    throw new VersionControlException("Failed to connect to GitLab. " + response.StatusDescription);
                }

                var user = JsonConvert.DeserializeObject<GitLabUserDto>(response.Content!);

                _profile.Email = user.Email;
                _profile.UserName = user.UserName;

                // download the avatar too
                using var httpClient = new HttpClient();
                // AvatarUrl must parse as an absolute URI; a bad or missing value throws and is
                // rewrapped by the catch below.
                var url = new Uri(user.AvatarUrl);
                var avatarData = await httpClient.GetByteArrayAsync(url);
                _profile.Avatar = avatarData.ToBase64String();

                return _profile;
            }
            catch (Exception ex)
            {
                // Every exception raised in the try is rewrapped here, so Connect only ever fails
                // with VersionControlException.
                throw new VersionControlException("Failed to connect to GitLab. " + ex.Message);
            }
        }

        public async Task<List<GitRemoteRepository>> GetAllRepositories()
        {
            // https://docs.gitlab.com/api/projects/#list-all-projects
            var request = new RestRequest("projects", Method.Get);
            // With membership=true, GitLab lists only projects the user is a member of, not every
            // project visible on the server.
            request.AddQueryParameter("membership", "true");
            var repositories = await GetObjects<GitLabProjectDto>(request);

            // Visibility is matched ignoring case, so "private" or "Private" marks the repository
            // private. "internal", "public" or a missing value all count as not private.
            return repositories.Select(project =>
                new GitRemoteRepository(project.Name)
                {
                    HttpsUri = new Uri(project.HttpCloneUrl),
                    IsPrivate = project.Visibility?.Equals("private", StringComparison.OrdinalIgnoreCase) ?? false
                }).ToList();
        }

        private RestClient CreateRestClient()
        {
            // The API base is HostDomain run through ExlcudePort with api/v4 appended, so
            // resources such as user and projects resolve under it.
            var gitLabApiUri = new UriBuilder(_profile.HostDomain)
                .ExlcudePort()
                .AppendPath("api/v4")
                .Uri;

            var options = new RestClientOptions(gitLabApiUri)
            {
                Authenticator = new JwtAuthenticator(_profile.PersonalAccessToken)
            };

            return new RestClient(options);
        }

        /// <summary>
        /// Reads the first page, then keeps requesting while X-Next-Page names another page,
        /// setting the page query parameter on the same request each time. Example: headers 2, 3
        /// and then empty give pages 1, 2 and 3, joined in order. A failed page throws through
        /// CheckResponse, and the results gathered so far are discarded.
        /// </summary>
        private async Task<IList<T>> GetObjects<T>(RestRequest request)
        {
            var result = new List<T>();

            var client = CreateRestClient();

            var response = await client.ExecuteGetAsync(request);
            CheckResponse(response);

            var dto = JsonConvert.DeserializeObject<List<T>>(response.Content)!;
            result.AddRange(dto);

            var nextPage = GetNextPageFromHeader(response);

            while (nextPage != 0)
            {
                // AddOrUpdate replaces the previous page value, so the request never carries two
                // page parameters.
                request.AddOrUpdateParameter("page", nextPage, ParameterType.QueryString);
                response = await client.ExecuteGetAsync(request);
                CheckResponse(response);

                dto = JsonConvert.DeserializeObject<List<T>>(response.Content)!;
                result.AddRange(dto);

                nextPage = GetNextPageFromHeader(response);
            }

            return result;
        }

        private static int GetNextPageFromHeader(RestResponse response)
        {
            var header = response.Headers!
                .FirstOrDefault(header => header.Name.Equals("X-Next-Page", StringComparison.Ordinal));

            if (header == null)
            {
                return 0;
            }

            // Returns 0, which ends the paging loop, when the header is missing or its value does
            // not parse as an integer; GitLab leaves it empty on the last page.
            return !int.TryParse(header.Value?.ToString(), out var nextPage) ? 0 : nextPage;
        }

        private static void CheckResponse(RestResponse response)
        {
            if (response.IsSuccessful)
            {
                return;
            }

            throw new VersionControlException("Failed to retrieve objects from GitLab. " + response.StatusDescription);
        }

        /// <summary>
        /// Holds only some fields of GitLab's user response. JsonProperty maps the snake_case
        /// names, and Json.NET ignores fields that are not listed.
        /// </summary>
        private class GitLabUserDto
        {
            [JsonProperty("avatar_url")]
            public string AvatarUrl { get; set; }

            [JsonProperty("email")]
            public string Email { get; set; }

            [JsonProperty("id")]
            public string Id { get; set; }

            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("state")]
            public string State { get; set; }

            [JsonProperty("username")]
            public string UserName { get; set; }
        }

        private class GitLabProjectDto
        {
            [JsonProperty("http_url_to_repo")]
            public string HttpCloneUrl { get; set; }

            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("visibility")]
            public string Visibility { get; set; }
        }
    }
}
