using System.Collections.Generic;
using System.Threading.Tasks;
using Evmeto.RunbookStudio.Models.Team;

namespace Evmeto.RunbookStudio.VersionControl
{
    /// <summary>
    /// Represents a client for a provider authenticated via a username and password or PAT, e.g. GitHub or ADO
    /// </summary>
    public interface IGitHostClient
    {
        /// <summary>
        /// Signs in to the provider and returns the resulting host profile for later remote calls.
        /// </summary>
        Task<GitHostProfile> Connect();

        /// <summary>
        /// Returns a list of all repositories that the currently logged in user has published
        /// </summary>
        Task<List<GitRemoteRepository>> GetAllRepositories();
    }
}
