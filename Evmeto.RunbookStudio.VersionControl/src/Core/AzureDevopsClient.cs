using System;
using System.Collections.Generic;
using System.Linq;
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
    /// Talks to the Azure DevOps REST API of the organization (or, on Azure DevOps Server, the
    /// collection) at the profile's host address, e.g. "https://dev.azure.com/contoso". It
    /// authenticates with the profile's personal access token as the password of basic
    /// authentication, with an empty user name.
    /// </summary>
    public sealed class AzureDevopsClient : IGitHostClient
    {
        private const string ApiVersion = "7.1";

        private readonly GitHostProfile _profile;

        public AzureDevopsClient(GitHostProfile profile)
        {
            Ensure.Any.IsNotNull(profile, nameof(profile));

            _profile = profile;
        }

        /// <summary>
        /// Reads the user the token belongs to from the organization's connection data, and the
        /// user's identity image as the avatar. Every failure surfaces as VersionControlException.
        /// </summary>
        public async Task<GitHostProfile> Connect()
        {
            try
            {
                var client = CreateRestClient();

                var response = await client.ExecuteGetAsync(new RestRequest("_apis/connectionData", Method.Get));
                CheckResponse(response);

                var user = JsonConvert.DeserializeObject<ConnectionDataDto>(response.Content!)?.AuthenticatedUser;
                if (user?.Id == null)
                {
                    throw new VersionControlException("The server did not name the authenticated user.");
                }

                var avatarRequest = new RestRequest("_api/_common/identityImage", Method.Get);
                avatarRequest.AddQueryParameter("id", user.Id);
                var avatarResponse = await client.ExecuteGetAsync(avatarRequest);
                if (!avatarResponse.IsSuccessful)
                {
                    throw new VersionControlException(avatarResponse.StatusDescription);
                }

                _profile.UserName = user.ProviderDisplayName;
                _profile.Email = user.Properties?.Account?.Value;
                _profile.Avatar = avatarResponse.RawBytes.ToBase64String();

                return _profile;
            }
            catch (Exception ex)
            {
                throw new VersionControlException("Failed to connect to Azure DevOps. " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Every repository of every project in the organization that the token can read. The
        /// owner is the repository's project; only repositories of public projects are public.
        /// </summary>
        public async Task<List<GitRemoteRepository>> GetAllRepositories()
        {
            var request = new RestRequest("_apis/git/repositories", Method.Get);
            request.AddQueryParameter("api-version", ApiVersion);

            var response = await CreateRestClient().ExecuteGetAsync(request);
            CheckResponse(response);

            var repositories = JsonConvert.DeserializeObject<ListDto<RepositoryDto>>(response.Content!)?.Value
                               ?? new List<RepositoryDto>();

            return repositories.Select(repository =>
                new GitRemoteRepository(repository.Name)
                {
                    HttpsUri = new Uri(repository.RemoteUrl),
                    Owner = repository.Project?.Name,
                    IsPrivate = !"public".Equals(repository.Project?.Visibility, StringComparison.OrdinalIgnoreCase),
                    IsFork = repository.IsFork
                }).ToList();
        }

        private RestClient CreateRestClient()
        {
            var options = new RestClientOptions(new UriBuilder(_profile.HostDomain).Uri)
            {
                Authenticator = new HttpBasicAuthenticator(string.Empty, _profile.PersonalAccessToken ?? string.Empty)
            };

            return new RestClient(options);
        }

        /// <summary>
        /// Azure DevOps answers a request it cannot authenticate with its sign-in page (status 203,
        /// HTML) rather than 401, so an answer that is not JSON counts as a failure too.
        /// </summary>
        private static void CheckResponse(RestResponse response)
        {
            if (response.IsSuccessful && (response.ContentType?.Contains("json") ?? false))
            {
                return;
            }

            var reason = response.IsSuccessful ? "The token was not accepted." : response.StatusDescription ?? response.ErrorMessage;
            throw new VersionControlException("Failed to retrieve objects from Azure DevOps. " + reason);
        }

        private class ConnectionDataDto
        {
            [JsonProperty("authenticatedUser")]
            public IdentityDto AuthenticatedUser { get; set; }
        }

        private class IdentityDto
        {
            [JsonProperty("id")]
            public string Id { get; set; }

            [JsonProperty("providerDisplayName")]
            public string ProviderDisplayName { get; set; }

            [JsonProperty("properties")]
            public IdentityPropertiesDto Properties { get; set; }
        }

        private class IdentityPropertiesDto
        {
            [JsonProperty("Account")]
            public PropertyValueDto Account { get; set; }
        }

        private class PropertyValueDto
        {
            [JsonProperty("$value")]
            public string Value { get; set; }
        }

        private class ListDto<T>
        {
            [JsonProperty("value")]
            public List<T> Value { get; set; }
        }

        private class RepositoryDto
        {
            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("remoteUrl")]
            public string RemoteUrl { get; set; }

            [JsonProperty("isFork")]
            public bool IsFork { get; set; }

            [JsonProperty("project")]
            public ProjectDto Project { get; set; }
        }

        private class ProjectDto
        {
            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("visibility")]
            public string Visibility { get; set; }
        }
    }
}
