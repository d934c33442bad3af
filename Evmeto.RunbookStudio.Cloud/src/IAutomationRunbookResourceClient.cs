using System.Collections.Generic;
using System.Threading.Tasks;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Cloud
{
    /// <summary>
    /// Client for a single runbook. Published and draft content are read separately and can differ.
    /// </summary>
    public interface IAutomationRunbookResourceClient
    {
        /// <summary>
        /// Deletes this runbook
        /// </summary>
        Task Delete();

        /// <summary>
        /// Gets the published runbook content in the current cloud
        /// </summary>
        Task<string> GetRunbookContent();

        /// <summary>
        /// Gets the draft runbook content in the current cloud
        /// </summary>
        Task<string> GetRunbookDraftContent();

        /// <summary>
        /// Retrieves the most recent test job of this runbook
        /// </summary>
        Task<RunbookTestJob> GetTestJob();

        /// <summary>
        /// Gets a single job stream
        /// </summary>
        /// <param name="jobStreamId">The stream ID, usually a timestamp</param>
        Task<RunbookJobStream> GetTestJobStream(string jobStreamId);

        /// <summary>
        /// Lists the available job streams
        /// </summary>
        /// <param name="filter">A filter to apply to the streams in the query</param>
        Task<IList<RunbookJobStream>> GetTestJobStreamsAsync(string? filter = null);

        /// <summary>
        /// Resumes a suspended test job
        /// </summary>
        Task ResumeTestJob();

        /// <summary>
        /// Starts a runbook test job
        /// </summary>
        /// <param name="runOn">The name of the hybrid runbook group to run on</param>
        /// <param name="parameters">The parameters to input into the runbook</param>
        Task<RunbookTestJob> StartTestJob(string? runOn = null, IDictionary<string, string>? parameters = null);

        /// <summary>
        /// Stops a test job
        /// </summary>
        Task StopTestJob();

        /// <summary>
        /// Suspends a running test job
        /// </summary>
        Task SuspendTestJob();
    }
}
