using System.Collections.Generic;
using System.Threading.Tasks;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Cloud
{
    /// <summary>
    /// Test job client for a single runbook, named by RunbookName. Unlike
    /// IAutomationRunbookResourceClient, it takes parameters as a read-only dictionary whose values
    /// may be null, and it lists streams with no filter.
    /// </summary>
    public interface IAutomationTestJobResourceClient
    {
        /// <summary>
        /// The name of the runbook with the test job
        /// </summary>
        string RunbookName { get; }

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
        Task<IList<RunbookJobStream>> ListTestJobStreams();

        /// <summary>
        /// Resumes a suspended test job
        /// </summary>
        Task ResumeTestJob();

        /// <summary>
        /// Starts a runbook test job
        /// </summary>
        /// <param name="runOn">The name of the hybrid runbook group to run on</param>
        /// <param name="parameters">The parameters to input into the runbook</param>
        Task<RunbookTestJob> StartTestJob(string? runOn = null, IReadOnlyDictionary<string, string?>? parameters = null);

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
