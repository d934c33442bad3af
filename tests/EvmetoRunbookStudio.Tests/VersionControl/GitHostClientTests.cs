/*
 * Runs each host client against LocalHttpServer, which answers registered paths with canned JSON
 * or image bytes and records every request's path and Authorization header. Connect fills the
 * profile's user name, email and base64 avatar from the host's user endpoint and an avatar
 * download. GetAllRepositories maps each host's listing into repository models with a name, an
 * HTTPS clone address, an owner, and privacy and fork flags. The failure tests expect a sign-in
 * page, an error status or an unreachable host to surface as VersionControlException.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.VersionControl;
using Evmeto.RunbookStudio.VersionControl.Core;
using Xunit;

namespace EvmetoRunbookStudio.Tests.VersionControl
{
    public class GitHostClientTests
    {
        /// <summary>
        /// Arbitrary bytes served as the avatar; the tests only check that they come back
        /// base64-encoded in the profile.
        /// </summary>
        private static readonly byte[] Avatar = { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };

        /// <summary>
        /// Builds the expected Basic header from the base64 of the UTF-8 text user, colon,
        /// password; with an empty user and password p, the encoded text is ":p".
        /// </summary>
        private static string Basic(string user, string password) =>
            "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));

        [Fact]
        public async Task AzureDevOpsConnectsWithTheTokenAndListsTheOrganizationsRepositories()
        {
            using (var server = new LocalHttpServer())
            {
                // From connectionData, providerDisplayName becomes the user name and the Account
                // property's $value becomes the email, while the id selects the identity image to
                // download.
                server.Reply("/contoso/_apis/connectionData",
                    "{\"authenticatedUser\":{\"id\":\"6f1c2d3e\",\"providerDisplayName\":\"Jane Doe\",\"properties\":{\"Account\":{\"$type\":\"System.String\",\"$value\":\"jane@contoso.com\"}}}}");
                server.Reply("/contoso/_api/_common/identityImage?id=6f1c2d3e", Avatar, "image/png");
                // The listing is requested at the organization root with an api-version query; the
                // first entry omits isFork, which must read as false, and the second is a fork in
                // a public project.
                server.Reply("/contoso/_apis/git/repositories?api-version=7.1",
                    "{\"count\":2,\"value\":[" +
                    "{\"name\":\"flows\",\"remoteUrl\":\"https://dev.azure.com/contoso/Ops/_git/flows\",\"project\":{\"name\":\"Ops\",\"visibility\":\"private\"}}," +
                    "{\"name\":\"samples\",\"remoteUrl\":\"https://dev.azure.com/contoso/Public/_git/samples\",\"isFork\":true,\"project\":{\"name\":\"Public\",\"visibility\":\"public\"}}]}");
                var profile = GitProvider.AzureDevOps.CreateDefaultProfile();
                // The host domain carries the organization path, so every request path begins with
                // that segment.
                profile.HostDomain = server.Address + "/contoso";
                profile.PersonalAccessToken = "pat-123";
                var client = new AzureDevopsClient(profile);

                // Connect returns the same profile object it filled, as Assert.Same checks, not a
                // copy.
                var connected = await client.Connect();
                var repositories = await client.GetAllRepositories();

                Assert.Same(profile, connected);
                Assert.Equal("Jane Doe", profile.UserName);
                Assert.Equal("jane@contoso.com", profile.Email);
                Assert.Equal(Convert.ToBase64String(Avatar), profile.Avatar);
                // Every request, the avatar download included, carries Basic auth with an empty
                // user name and the token as the password.
                Assert.All(server.Requests, x => Assert.Equal(Basic(string.Empty, "pat-123"), x.Authorization));

                Assert.Equal(new[] { "flows", "samples" }, repositories.Select(x => x.Name));
                // HttpsUri comes from remoteUrl, Owner from the project name and IsPrivate from
                // the project visibility.
                Assert.Equal(new Uri("https://dev.azure.com/contoso/Ops/_git/flows"), repositories[0].HttpsUri);
                Assert.Equal("Ops", repositories[0].Owner);
                Assert.True(repositories[0].IsPrivate);
                Assert.False(repositories[0].IsFork);
                Assert.False(repositories[1].IsPrivate);
                Assert.True(repositories[1].IsFork);
            }
        }

        [Fact]
        public async Task AzureDevOpsTreatsItsSignInPageAndErrorsAsFailures()
        {
            using (var server = new LocalHttpServer())
            {
                // A 203 answer with an HTML body stands in for the host's sign-in page; Connect
                // must not read it as user data.
                server.Reply("/contoso/_apis/connectionData", Encoding.UTF8.GetBytes("<html>Sign in</html>"), "text/html", 203);
                server.Reply("/contoso/_apis/git/repositories", "{\"message\":\"denied\"}", 401);
                var client = new AzureDevopsClient(new GitHostProfile { ProfileName = "Azure DevOps", HostDomain = server.Address + "/contoso", PersonalAccessToken = "expired" });

                var connect = await Assert.ThrowsAsync<VersionControlException>(() => client.Connect());
                Assert.Contains("Azure DevOps", connect.Message);
                // The listing call with the same token must also throw rather than return results.
                await Assert.ThrowsAsync<VersionControlException>(() => client.GetAllRepositories());
            }
        }

        [Fact]
        public async Task BitbucketServerConnectsAsTheUserAndFollowsTheRepositoryPages()
        {
            using (var server = new LocalHttpServer())
            {
                // Bitbucket looks the user up by the profile's user name under the REST 1.0 users
                // path and fetches the avatar from users/<name>/avatar.png at the host root.
                server.Reply("/rest/api/1.0/users/jane", "{\"name\":\"jane\",\"slug\":\"jane\",\"displayName\":\"Jane Doe\",\"emailAddress\":\"jane@contoso.com\"}");
                server.Reply("/users/jane/avatar.png", Avatar, "image/png");
                // The first page, requested with limit=100, has isLastPage false and nextPageStart
                // 1, so the client must ask again with start=1; the second page ends the loop with
                // isLastPage true.
                server.Reply("/rest/api/1.0/repos?limit=100",
                    "{\"isLastPage\":false,\"nextPageStart\":1,\"values\":[{\"name\":\"flows\",\"public\":false,\"project\":{\"key\":\"OPS\"}," +
                    "\"links\":{\"clone\":[{\"href\":\"ssh://git@localhost:7999/ops/flows.git\",\"name\":\"ssh\"},{\"href\":\"https://bitbucket.contoso.com/scm/ops/flows.git\",\"name\":\"http\"}]}}]}");
                server.Reply("/rest/api/1.0/repos?limit=100&start=1",
                    "{\"isLastPage\":true,\"values\":[{\"name\":\"flows-fork\",\"public\":true,\"origin\":{\"name\":\"flows\"},\"project\":{\"key\":\"~JANE\"}," +
                    "\"links\":{\"clone\":[{\"href\":\"https://bitbucket.contoso.com/scm/~jane/flows-fork.git\",\"name\":\"http\"}]}}]}");
                var profile = new GitHostProfile { ProfileName = "Bitbucket Server", HostDomain = server.Address, UserName = "jane", Password = "app-password" };
                var client = new BitBucketClient(profile);

                await client.Connect();
                var repositories = await client.GetAllRepositories();

                Assert.Equal("jane@contoso.com", profile.Email);
                Assert.Equal(Convert.ToBase64String(Avatar), profile.Avatar);
                // Bitbucket signs in with Basic auth built from the user name and password,
                // checked on the first request.
                Assert.Equal(Basic("jane", "app-password"), server.Requests.First().Authorization);

                Assert.Equal(new[] { "flows", "flows-fork" }, repositories.Select(x => x.Name));
                Assert.Equal(new Uri("https://bitbucket.contoso.com/scm/ops/flows.git"), repositories[0].HttpsUri);
                Assert.Equal("OPS", repositories[0].Owner);
                Assert.True(repositories[0].IsPrivate);
                Assert.False(repositories[0].IsFork);
                Assert.False(repositories[1].IsPrivate);
                Assert.True(repositories[1].IsFork);
            }
        }

        [Fact]
        public async Task GitHubEnterpriseConnectsToTheServerOfItsProfile()
        {
            using (var server = new LocalHttpServer())
            {
                // GitHub Enterprise's API sits under /api/v3 on the profile's host; login becomes
                // the user name, and avatar_url points back at this server for the avatar.
                server.Reply("/api/v3/user", "{\"login\":\"jane\",\"email\":\"jane@contoso.com\",\"avatar_url\":\"" + server.Address + "/avatars/jane\"}");
                server.Reply("/avatars/jane", Avatar, "image/png");
                // The listing is a bare JSON array: clone_url gives HttpsUri and owner.login gives
                // Owner.
                server.Reply("/api/v3/user/repos",
                    "[{\"name\":\"flows\",\"clone_url\":\"https://ghe.contoso.com/ops/flows.git\",\"private\":true,\"owner\":{\"login\":\"ops\"}}]");
                var profile = GitProvider.GitHubEnterprise.CreateDefaultProfile();
                profile.HostDomain = server.Address;
                profile.PersonalAccessToken = "pat-123";
                var client = new GitHubClient(profile);

                await client.Connect();
                var repositories = await client.GetAllRepositories();

                Assert.Equal("jane", profile.UserName);
                Assert.Equal(Convert.ToBase64String(Avatar), profile.Avatar);
                Assert.Equal(new Uri("https://ghe.contoso.com/ops/flows.git"), repositories.Single().HttpsUri);
                Assert.Equal("ops", repositories[0].Owner);
                // Only the token at the end of the header is checked, so the scheme word in front
                // is left open.
                Assert.Contains(server.Requests, x => x.PathAndQuery.StartsWith("/api/v3/user/repos") && x.Authorization.EndsWith("pat-123"));
            }
        }

        [Fact]
        public async Task GitLabSignsInWithThePersonalAccessTokenOfItsProfile()
        {
            // Port 80 is used because the GitLab client drops any port from the host domain, so
            // the port-less loopback domain in the profile must reach this server on the default
            // port.
            using (var server = new LocalHttpServer(80))
            {
                server.Reply("/api/v4/user", "{\"username\":\"jane\",\"email\":\"jane@contoso.com\",\"avatar_url\":\"" + server.Address + "/avatars/jane\"}");
                server.Reply("/avatars/jane", Avatar, "image/png");
                var profile = new GitHostProfile { HostDomain = "http://127.0.0.1", PersonalAccessToken = "pat-123" };

                await new GitLabClient(profile).Connect();

                Assert.Equal("jane", profile.UserName);
                Assert.Equal(Convert.ToBase64String(Avatar), profile.Avatar);
                // GitLab sends the token as a Bearer header, not as Basic credentials.
                Assert.Equal("Bearer pat-123", server.Requests.First().Authorization);
            }
        }

        [Fact]
        public async Task BitbucketAndGitLabReportAnUnreachableOrRefusingHostAsVersionControlException()
        {
            using (var server = new LocalHttpServer())
            {
                // Bitbucket's 401 answer with an errors array must become a
                // VersionControlException that mentions Bitbucket.
                server.Reply("/rest/api/1.0/users/jane", "{\"errors\":[{\"message\":\"Authentication failed\"}]}", 401);
                var bitbucket = new BitBucketClient(new GitHostProfile { HostDomain = server.Address, UserName = "jane", Password = "wrong" });

                var refused = await Assert.ThrowsAsync<VersionControlException>(() => bitbucket.Connect());
                Assert.Contains("Bitbucket", refused.Message);
            }

            // GitLab drops the port and asks the host's default one; nothing here serves its API.
            var gitLab = new GitLabClient(new GitHostProfile { HostDomain = "http://127.0.0.1:1", PersonalAccessToken = "pat-123" });
            var unreachable = await Assert.ThrowsAsync<VersionControlException>(() => gitLab.Connect());
            // The message must begin with this exact sentence, whatever detail follows it.
            Assert.StartsWith("Failed to connect to GitLab.", unreachable.Message);
        }
    }
}
