using System.Threading.Tasks;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Cloud.Core
{
    /// <summary>
    /// Runbook collection client that adds script content and publishing to the common create,
    /// read, update and delete operations.
    /// </summary>
    public interface IAutomationRunbookCollectionClient : IAutomationCollectionClient<RunbookAsset>
    {
        /// <summary>
        /// Gets the Powershell script content of a runbook
        /// </summary>
        /// <param name="runbookName">The name of the runbook to fetch</param>
        Task<string> GetRunbookContent(string runbookName);

        /// <summary>
        /// Gets the draft Powershell script content of a runbook
        /// </summary>
        /// <param name="runbookName">The name of the runbook to fetch</param>
        Task<string> GetRunbookDraftContent(string runbookName);

        /// <summary>
        /// Publishes a runbook to Azure
        /// </summary>
        /// <param name="sourceRunbook">The runbook to publish</param>
        Task<RunbookAsset> PublishRunbook(RunbookAsset sourceRunbook);
    }
}
