using System.Collections.Generic;
using System.Threading.Tasks;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Cloud
{
    /// <summary>
    /// Client for a single runbook job. Each call acts on the job it was created for.
    /// </summary>
    public interface IAutomationJobResourceClient
    {
        /// <summary>
        /// Gets a job stream from the job
        /// </summary>
        /// <param name="jobStreamId">The stream ID, usually a timestamp</param>
        Task<RunbookJobStream> GetJobStream(string jobStreamId);

        /// <summary>
        /// Gets a runbook job
        /// </summary>
        Task<RunbookJob> GetRunbookJob();

        /// <summary>
        /// Gets the job streams from the job
        /// </summary>
        Task<IList<RunbookJobStream>> GetJobStreams(string? filter = null);

        /// <summary>
        /// Resumes a suspended job
        /// </summary>
        Task ResumeJob();

        /// <summary>
        /// Suspends a running job
        /// </summary>
        Task SuspendJob();

        /// <summary>
        /// Stops a job
        /// </summary>
        Task StopJob();
    }
}
