/*
 * Contract for running test jobs of one runbook. It holds a nullable status, a refresh switch and
 * a string-keyed cache of streams, and offers async start, stop, suspend, resume and last-test
 * retrieval.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DynamicData;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services.Core;

namespace Evmeto.RunbookStudio.Services
{
    public interface IRunbookTestJobService : IDisposable
    {
        bool IsRefreshEnabled { get; set; }

        RunbookAsset Runbook { get; }

        string RunbookName { get; }

        RunbookType RunbookType { get; }

        IList<string> RunOnSources { get; }

        /// <summary>
        /// Null stands for no known status, and the setter lets callers change it.
        /// </summary>
        JobStatus? Status { get; set; }

        IObservableCache<RunbookJobStream, string> Streams { get; }

        Task<RunbookTestJob> GetLastTestJob();

        Task RefreshJobStreams();

        Task ResumeTestJob();

        /// <summary>
        /// Parameter values are optional, and runOn is a string.
        /// </summary>
        Task StartTestJob(string runOn, IReadOnlyDictionary<string, string> parameterValues = null);

        Task StopTestJob();

        Task SuspendTestJob();

        Task<RunbookTestJob> ViewLastTest();
    }
}
