/*
 * Reads a Bitbucket account and its repositories into the app's models, and picks the API from the
 * profile's host on every call. Connect and GetAllRepositories each build a new RestClient whose
 * base address and credentials come from the profile. They send GET requests through GetObject,
 * which turns a failed status into VersionControlException and reads the JSON body into a private
 * DTO. The results are mapped onto GitHostProfile or GitRemoteRepository. Connect writes into the
 * profile object it was given and returns that same object, and listing repositories loops page by
 * page until the API reports the last page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models.Team;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Authenticators;

namespace Evmeto.RunbookStudio.VersionControl.Core
{
    /// <summary>
    /// Talks to Bitbucket with basic authentication (the profile's user name and app password).
    /// A profile on bitbucket.org, e.g. "jane@bitbucket.org/jane", uses the Bitbucket Cloud REST
    /// API 2.0 at api.bitbucket.org; a profile on any other host is a Bitbucket Server and uses
    /// its REST API 1.0 under that host's address.
    /// </summary>
    public sealed class BitBucketClient : IGitHostClient
    {
        /// <summary>
        /// Host that marks a profile as Bitbucket Cloud; IsCloud compares it, ignoring case, with
        /// the host part of HostDomain.
        /// </summary>
        private const string CloudHost = "bitbucket.org";
        /// <summary>
        /// Fixed base address for every Cloud request; the relative paths "user", "user/emails" and
        /// "repositories" are sent under it.
        /// </summary>
        private const string CloudApiAddress = "https://api.bitbucket.org/2.0";
        /// <summary>
        /// Prefix of each Server API request path relative to ServerAddress; the Server avatar URL
        /// is built without it.
        /// </summary>
        private const string ServerApiPath = "rest/api/1.0";
        /// <summary>
        /// Page size requested: sent as "pagelen" on Cloud and "limit" on Server. The loops don't
        /// count items; they follow the next link or isLastPage instead.
        /// </summary>
        private const int PageSize = 100;

        /// <summary>
        /// Shared with the caller: Connect changes it, and every request reads its host and
        /// credentials at the moment of the call.
        /// </summary>
        private readonly GitHostProfile _profile;

        public BitBucketClient(GitHostProfile profile)
        {
            Ensure.Any.IsNotNull(profile, nameof(profile));

            _profile = profile;
        }

        /// <summary>
        /// Reads the signed-in user's name, primary email and avatar into the profile. Every
        /// failure surfaces as VersionControlException.
        /// </summary>
        public async Task<GitHostProfile> Connect()
        {
            try
            {
                var client = CreateRestClient();
                // Each branch below assigns both of these, so they are set before the avatar
                // download.
                string email;
                Uri avatarUri;

                if (IsCloud)
                {
                    // On Cloud the user object supplies only the avatar link; the email comes from
                    // the separate emails list.
                    var user = await GetObject<CloudUserDto>(client, new RestRequest("user"));
                    var emails = await GetObject<CloudPageDto<CloudEmailDto>>(client, new RestRequest("user/emails"));
                    // Takes the address flagged primary; it is null when no entry is primary or
                    // the list is absent.
                    email = emails.Values?.FirstOrDefault(x => x.IsPrimary)?.Email;
                    avatarUri = new Uri(user.Links.Avatar.Href);
                }
                else
                {
                    // Server looks the user up by the profile's user name, escaped so characters
                    // such as '@' or spaces stay inside one path segment.
                    var user = await GetObject<ServerUserDto>(client, new RestRequest(ServerApiPath + "/users/" + Uri.EscapeDataString(_profile.UserName)));
                    email = user.EmailAddress;
                    // The Server avatar path comes from the user's slug under the credential-free
                    // server address, e.g. slug "jane" gives "users/jane/avatar.png".
                    avatarUri = new UriBuilder(ServerAddress).AppendPath("users/" + user.Slug + "/avatar.png").Uri;
                }

                // The avatar is fetched with a plain HttpClient, so this request carries no basic
                // credentials; the client is disposed when the try block ends.
                using var httpClient = new HttpClient();
                var avatarData = await httpClient.GetByteArrayAsync(avatarUri);

                // The profile is changed only after every request has succeeded, so a failure
                // leaves its email and avatar as they were.
                _profile.Email = email;
                _profile.Avatar = avatarData.ToBase64String();

                return _profile;
            }
            catch (Exception ex)
            {
                // This also wraps a VersionControlException from GetObject, so that message
                // follows this prefix.
                throw new VersionControlException("Failed to connect to Bitbucket. " + ex.Message, ex);
            }
        }

        /// <summary>
        /// The repositories the user is a member of (Cloud) or may read (Server), following the
        /// API's pages. The owner is the workspace (Cloud) or the project key (Server).
        /// </summary>
        public async Task<List<GitRemoteRepository>> GetAllRepositories()
        {
            var client = CreateRestClient();
            var result = new List<GitRemoteRepository>();

            if (IsCloud)
            {
                var request = new RestRequest("repositories");
                request.AddQueryParameter("role", "member");
                request.AddQueryParameter("pagelen", PageSize.ToString());
                // The loop ends when request is null, which happens after a page with no next
                // link.
                while (request != null)
                {
                    var page = await GetObject<CloudPageDto<CloudRepositoryDto>>(client, request);
                    // Cloud marks a fork by a non-null parent; its contents are never read, so it
                    // is typed as object.
                    result.AddRange(page.Values.Select(x => new GitRemoteRepository(x.Name)
                    {
                        HttpsUri = GetCloneUri(x.Links, "https"),
                        Owner = x.Workspace?.Slug,
                        IsPrivate = x.IsPrivate,
                        IsFork = x.Parent != null
                    }));
                    // Each page names the next one by its full address; the last page names none.
                    request = page.Next.IsNullOrEmpty() ? null : new RestRequest(page.Next);
                }

                return result;
            }

            // Server pages by offset: the first request has no start, and each later one carries
            // the previous page's nextPageStart.
            var serverRequest = new RestRequest(ServerApiPath + "/repos");
            serverRequest.AddQueryParameter("limit", PageSize.ToString());
            while (true)
            {
                var page = await GetObject<ServerPageDto<ServerRepositoryDto>>(client, serverRequest);
                result.AddRange(page.Values.Select(x => new GitRemoteRepository(x.Name)
                {
                    HttpsUri = GetCloneUri(x.Links, "http"),
                    Owner = x.Project?.Key,
                    IsPrivate = !x.Public,
                    IsFork = x.Origin != null
                }));

                if (page.IsLastPage)
                {
                    return result;
                }

                // AddOrUpdateParameter replaces the earlier start value, so the reused request
                // never holds two. For example, with 100 per page the second request asks from
                // start 100.
                serverRequest.AddOrUpdateParameter("start", page.NextPageStart, ParameterType.QueryString);
            }
        }

        /// <summary>
        /// HostDomain with any user name and password removed, so credentials travel only through
        /// the authenticator; UriBuilder reads a HostDomain without a scheme as http.
        /// </summary>
        private Uri ServerAddress => new UriBuilder(_profile.HostDomain) { UserName = string.Empty, Password = string.Empty }.Uri;

        private bool IsCloud => new UriBuilder(_profile.HostDomain).Host.EqualsIgnoreCase(CloudHost);

        private RestClient CreateRestClient()
        {
            // Cloud requests ignore the profile's address and go to the fixed API host; only
            // Server uses ServerAddress.
            var options = new RestClientOptions(IsCloud ? new Uri(CloudApiAddress) : ServerAddress)
            {
                Authenticator = new HttpBasicAuthenticator(_profile.UserName ?? string.Empty, _profile.Password ?? string.Empty)
            };

            return new RestClient(options);
        }

        private static async Task<T> GetObject<T>(RestClient client, RestRequest request)
        {
            // A non-success status or transport error becomes a VersionControlException carrying
            // the status text, or the error message when there is no status text.
            var response = await client.ExecuteGetAsync(request);
            if (!response.IsSuccessful)
            {
                throw new VersionControlException("Failed to retrieve objects from Bitbucket. " + (response.StatusDescription ?? response.ErrorMessage));
            }

            return JsonConvert.DeserializeObject<T>(response.Content!)!;
        }

        /// <summary>
        /// The clone link of the given kind ("https" on Cloud, "http" on Server, which serves it
        /// over https when the server does).
        /// </summary>
        private static Uri GetCloneUri(LinksDto links, string kind)
        {
            // Takes the first clone link whose name matches, ignoring case; missing links, a
            // missing clone list or no match give a null URI instead of an error.
            var href = links?.Clone?.FirstOrDefault(x => kind.EqualsIgnoreCase(x.Name))?.Href;
            return href == null ? null : new Uri(href);
        }

        /// <summary>
        /// One link object: href is the address, and name is set on clone links to tell their
        /// protocols apart.
        /// </summary>
        private class HrefDto
        {
            [JsonProperty("href")]
            public string Href { get; set; }

            [JsonProperty("name")]
            public string Name { get; set; }
        }

        private class LinksDto
        {
            [JsonProperty("avatar")]
            public HrefDto Avatar { get; set; }

            [JsonProperty("clone")]
            public List<HrefDto> Clone { get; set; }
        }

        private class CloudUserDto
        {
            [JsonProperty("links")]
            public LinksDto Links { get; set; }
        }

        private class CloudEmailDto
        {
            [JsonProperty("email")]
            public string Email { get; set; }

            [JsonProperty("is_primary")]
            public bool IsPrimary { get; set; }
        }

        private class CloudPageDto<T>
        {
            [JsonProperty("values")]
            public List<T> Values { get; set; }

            [JsonProperty("next")]
            public string Next { get; set; }
        }

        private class CloudWorkspaceDto
        {
            [JsonProperty("slug")]
            public string Slug { get; set; }
        }

        private class CloudRepositoryDto
        {
            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("is_private")]
            public bool IsPrivate { get; set; }

            [JsonProperty("parent")]
            public object Parent { get; set; }

            [JsonProperty("workspace")]
            public CloudWorkspaceDto Workspace { get; set; }

            [JsonProperty("links")]
            public LinksDto Links { get; set; }
        }

        private class ServerUserDto
        {
            [JsonProperty("slug")]
            public string Slug { get; set; }

            [JsonProperty("emailAddress")]
            public string EmailAddress { get; set; }
        }

        private class ServerPageDto<T>
        {
            [JsonProperty("values")]
            public List<T> Values { get; set; }

            [JsonProperty("isLastPage")]
            public bool IsLastPage { get; set; }

            /// <summary>
            /// Offset of the first item on the next page; it is read only while isLastPage is
            /// false.
            /// </summary>
            [JsonProperty("nextPageStart")]
            public int NextPageStart { get; set; }
        }

        private class ServerProjectDto
        {
            [JsonProperty("key")]
            public string Key { get; set; }
        }

        private class ServerRepositoryDto
        {
            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("public")]
            public bool Public { get; set; }

            /// <summary>
            /// Present for a forked Server repository; it is used only as a fork flag.
            /// </summary>
            [JsonProperty("origin")]
            public object Origin { get; set; }

            [JsonProperty("project")]
            public ServerProjectDto Project { get; set; }

            [JsonProperty("links")]
            public LinksDto Links { get; set; }
        }
    }
}
