using System.Threading.Tasks;
using Evmeto.RunbookStudio.Cloud.Core;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Cloud
{
    /// <summary>
    /// This interface has the same members as IAutomationRunbookCollectionClient in Core, but it is
    /// a separate type, so one cannot stand in for the other.
    /// </summary>
    public interface IAutomationRunboolCollectionClient : IAutomationCollectionClient<RunbookAsset>
    {
        /// <summary>
        /// Gets the Powershell script content of a runbook
        /// </summary>
        /// <param name="runbookName">The name of the runbook to fetch</param>
        Task<string> GetRunbookContent(string runbookName);

        /// <summary>
        /// Gets the Powershell script content of a runbook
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
