/*
 * Wraps one Azure Automation job resource and exposes reading the job, listing its output streams
 * and changing its state, converting SDK results to local model types with ConvertToLocalCopy.
 * Every SDK call is made inside a try block that catches any exception and rethrows it as
 * CloudOperationException, reusing the original message and keeping the original as the inner
 * exception.
 */
using Azure.ResourceManager.Automation;
using Azure.ResourceManager.Automation.Models;
using Evmeto.RunbookStudio.Common.Exceptions;
using Evmeto.RunbookStudio.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Evmeto.RunbookStudio.Cloud.Core
{
    /// <summary>
    /// A sub-client object to get information relating to an Azure Automation job
    /// </summary>
    public sealed class AutomationJobResourceClient : IAutomationJobResourceClient
    {
        private readonly AutomationJobResource _resource;

        public AutomationJobResourceClient(AutomationJobResource jobResource)
        {
            _resource = EnsureThat.Ensure.Any.IsNotNull(jobResource, nameof(jobResource));
        }

        public async Task<RunbookJobStream> GetJobStream(string jobStreamId)
        {
            // A null or empty id is rejected before any call is made, and this check sits outside
            // the try, so that failure is not wrapped in CloudOperationException.
            EnsureThat.Ensure.String.IsNotNullOrEmpty(jobStreamId, nameof(jobStreamId));

            try
            {
                var result = await _resource.GetJobStreamAsync(jobStreamId: jobStreamId).ConfigureAwait(false);
                return result.Value.ConvertToLocalCopy();
            }
            catch (Exception ex)
            {
                throw new CloudOperationException(ex.Message, ex);
            }
        }

        public async Task<IList<RunbookJobStream>> GetJobStreams(string filter = null)
        {
            // Pages through all streams and copies each into this list; if any page fails, the
            // items already gathered are discarded and only the wrapped exception reaches the
            // caller.
            var result = new List<RunbookJobStream>();
            try
            {
                // A null filter is passed to the SDK unchanged.
                await foreach (var jobStream in _resource.GetJobStreamsAsync(filter).ConfigureAwait(false))
                {
                    result.Add(jobStream.ConvertToLocalCopy());
                }
            }
            catch (Exception ex)
            {
                throw new CloudOperationException(ex.Message, ex);
            }

            return result;
        }

        public async Task<RunbookJob> GetRunbookJob()
        {
            try
            {
                var result = await _resource.GetAsync().ConfigureAwait(false);
                // HasData runs inside the try, so a response without data is also reported as
                // CloudOperationException.
                return EnsureThat.Ensure.Any.HasData(result.Value).ConvertToLocalCopy();
            }
            catch (Exception ex)
            {
                throw new CloudOperationException(ex.Message, ex);
            }
        }

        public async Task ResumeJob()
        {
            try
            {
                // Awaits the request to completion without returning the job's new state;
                // GetRunbookJob reads it. StopJob and SuspendJob work the same way.
                await _resource.ResumeAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw new CloudOperationException(ex.Message, ex);
            }
        }

        public async Task StopJob()
        {
            try
            {
                await _resource.StopAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw new CloudOperationException(ex.Message, ex);
            }
        }

        public async Task SuspendJob()
        {
            try
            {
                await _resource.SuspendAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw new CloudOperationException(ex.Message, ex);
            }
        }
    }
}
