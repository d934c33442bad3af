/*
 * Contract for one runbook job: its identity and metadata, three string-keyed caches of job
 * streams, and async refresh, resume, stop and suspend operations.
 */
using System;
using System.Threading.Tasks;
using DynamicData;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Services
{
    public interface IRunbookJobService : IDisposable
    {
        DateTimeOffset CreateTime { get; }

        /// <summary>
        /// Error and output streams have their own caches next to the full JobStreams cache.
        /// </summary>
        IObservableCache<RunbookJobStream, string> ErrorStreams { get; }

        Guid JobId { get; }

        IObservableCache<RunbookJobStream, string> JobStreams { get; }

        IObservableCache<RunbookJobStream, string> OutputStreams { get; }

        RunbookJob RunbookJob { get; }

        string RunbookName { get; }

        RunbookType RunbookType { get; }

        string RunOn { get; }

        /// <summary>
        /// Completes with a Reactive Unit rather than a plain Task.
        /// </summary>
        Task<System.Reactive.Unit> Refresh();

        Task ResumeJob();

        Task StopJob();

        Task SuspendJob();
    }
}
