/*
 * Wraps one runbook's test-job operations on Azure Automation: starting, reading, suspending,
 * resuming and stopping the single test job, and reading its output streams. Every call goes
 * through the runbook resource given at construction. SDK results are turned into local model
 * copies with ConvertToLocalCopy, so callers do not hold Azure SDK types. Every method except
 * GetTestJob rethrows any SDK failure as a CloudOperationException that carries the original
 * message and inner exception. GetTestJob lets exceptions pass as they are.
 */
using Azure.ResourceManager.Automation;
using Azure.ResourceManager.Automation.Models;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RunbookTestJob = Evmeto.RunbookStudio.Models.RunbookTestJob;

namespace Evmeto.RunbookStudio.Cloud.Core
{
    public sealed class AutomationTestJobResourceClient : IAutomationTestJobResourceClient
    {
        /// <summary>
        /// The runbook whose test job every method acts on; it is checked for null once here and
        /// never replaced.
        /// </summary>
        private readonly AutomationRunbookResource _runbookResource;

        public AutomationTestJobResourceClient(AutomationRunbookResource runbookResource)
        {
            _runbookResource = Ensure.Any.IsNotNull(runbookResource, nameof(runbookResource));
        }
        public async Task<RunbookTestJob> GetTestJob()
        {
            // Returns null when the response carries no job. Exceptions here are not wrapped,
            // unlike in the other methods.
            var result = await _runbookResource.GetTestJobAsync()
                .ConfigureAwait(false);
            return result.Value?.ConvertToLocalCopy();
        }

        public async Task<RunbookJobStream> GetTestJobStream(string jobStreamId)
        {
            try
            {
                var result = await _runbookResource.GetTestJobStreamAsync(jobStreamId)
                .ConfigureAwait(false);
                return result.Value?.ConvertToLocalCopy();
            }
            catch (Exception ex)
            {
                throw new CloudOperationException(ex.Message, ex);
            }
        }

        public async Task<IList<RunbookJobStream>> ListTestJobStreams()
        {
            var result = new List<RunbookJobStream>();
            // Only the pageable sequence is built here. Errors that occur while it is enumerated
            // are caught by the try below.
            var getStreams = _runbookResource.GetTestJobStreamsAsync();
            try
            {
                // Streams are collected in service order. If enumeration fails midway, the streams
                // read so far are discarded and only the wrapped exception reaches the caller.
                await foreach (var stream in getStreams.ConfigureAwait(false))
                {
                    result.Add(stream.ConvertToLocalCopy());
                }
            }
            catch (Exception ex)
            {
                throw new CloudOperationException(ex.Message, ex);
            }
            return result;
        }

        public async Task ResumeTestJob()
        {
            try
            {
                await _runbookResource.ResumeTestJobAsync()
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw new CloudOperationException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Last segment of the runbook's ARM resource id.
        /// </summary>
        public string RunbookName => _runbookResource.Id.Name;

        /// <summary>
        /// A null runOn leaves RunOn unset. A null or empty parameters map adds no parameters at
        /// all.
        /// </summary>
        public async Task<RunbookTestJob> StartTestJob(string runOn = null, IReadOnlyDictionary<string, string> parameters = null)
        {
            try
            {
                var content = new RunbookTestJobCreateContent { RunOn = runOn };

                if (parameters?.Any() ?? false)
                {
                    content.Parameters.AddRange(parameters);
                }

                var result = await _runbookResource.CreateTestJobAsync(content)
                    .ConfigureAwait(false);
                // Unlike the getters, there is no null check here. If the response holds no value,
                // the resulting exception is caught below and wrapped.
                return result.Value.ConvertToLocalCopy();
            }
            catch (Exception ex)
            {
                throw new CloudOperationException(ex.Message, ex);
            }
        }

        public async Task StopTestJob()
        {
            try
            {
                await _runbookResource.StopTestJobAsync()
                .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw new CloudOperationException(ex.Message, ex);
            }
        }

        public async Task SuspendTestJob()
        {
            try
            {
                await _runbookResource.SuspendTestJobAsync()
                .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw new CloudOperationException(ex.Message, ex);
            }
        }
    }
}
