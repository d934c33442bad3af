/*
 * Adds GitHub organization listing to the host client, plus repository lists per organization or
 * for the user, all asynchronous.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Evmeto.RunbookStudio.Models.Team;

namespace Evmeto.RunbookStudio.VersionControl
{
    public interface IGitHubClient : IGitHostClient
    {
        Task<List<GitHubOrganization>> GetOrganizationsForUser();

        Task<List<GitRemoteRepository>> GetRepositoriesForOrginization(string organization);

        Task<List<GitRemoteRepository>> GetRepositoriesForUser();
    }
}
