/*
 * Wraps one Azure Automation runbook resource so callers can delete it, read its content and draft
 * content, and drive its test job: start, read, stream output, suspend, resume and stop. Each call
 * forwards to the held AutomationRunbookResource. Any failure is rethrown as
 * CloudOperationException with the original as the inner exception, so callers catch a single
 * type. The one exception is a 404 on delete, which is ignored. SDK results are turned into the
 * application's own model types by ConvertToLocalCopy before they are returned. The test-job calls
 * take no job id, so they all address the runbook's test job, which StartTestJob creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Azure;
using Azure.ResourceManager.Automation;
using Azure.ResourceManager.Automation.Models;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models;
using RunbookTestJob = Evmeto.RunbookStudio.Models.RunbookTestJob;

namespace Evmeto.RunbookStudio.Cloud.Core
{
    public sealed class AutomationRunbookResourceClient : IAutomationRunbookResourceClient
    {
        private readonly AutomationRunbookResource _resource;

        public AutomationRunbookResourceClient(AutomationRunbookResource resource)
        {
            // The null check in the constructor means every method below can use _resource without
            // checking it again.
            _resource = Ensure.Any.IsNotNull(resource, nameof(resource));
        }

        public async Task Delete()
        {
            // A 404 is swallowed so that deleting a runbook that no longer exists counts as
            // success; WaitUntil.Completed makes the task finish only after the long-running
            // delete has ended.
            try
            {
                await _resource.DeleteAsync(WaitUntil.Completed).ConfigureAwait(false);
            }
            catch (RequestFailedException ex) when (ex.Status == 404)
            {
                // Nothing to delete.
            }
            catch (Exception ex)
            {
                throw new CloudOperationException(ex.Message, ex);
            }
        }

        public async Task<string> GetRunbookContent()
        {
            try
            {
                // Reads the runbook's content, while GetRunbookDraftContent below reads the draft.
                return await _resource.GetContentAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw new CloudOperationException(ex.Message, ex);
            }
        }

        public async Task<string> GetRunbookDraftContent()
        {
            try
            {
                return await _resource.GetContentRunbookDraftAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw new CloudOperationException(ex.Message, ex);
            }
        }

        public async Task<RunbookTestJob> GetTestJob()
        {
            try
            {
                // The SDK type is fully qualified because the using alias at the top makes the
                // bare name RunbookTestJob refer to the application model returned by this method.
                Response<Azure.ResourceManager.Automation.Models.RunbookTestJob>? job = 
                    await _resource.GetTestJobAsync().ConfigureAwait(false);
                return job.Value.ConvertToLocalCopy();
            }
            catch (Exception ex)
            {
                throw new CloudOperationException(ex.Message, ex);
            }
        }

        public async Task<RunbookJobStream> GetTestJobStream(string jobStreamId)
        {
            try
            {
                Response<AutomationJobStream>? jobstream = 
                    await _resource.GetTestJobStreamAsync(jobStreamId).ConfigureAwait(false);
                // The null-conditionals return null instead of throwing when the response or its
                // value is missing.
                return jobstream?.Value?.ConvertToLocalCopy();
            }
            catch (Exception ex)
            {
                throw new CloudOperationException(ex.Message, ex);
            }
        }

        /// <summary>
        /// The filter is passed to the service unchanged, and the default null sends no filter.
        /// </summary>
        public async Task<IList<RunbookJobStream>> GetTestJobStreamsAsync(string filter = null)
        {
            var result = new List<RunbookJobStream>();
            // Every page is enumerated into a list before the method returns, so a failure on any
            // page discards the streams already gathered and surfaces as CloudOperationException.
            try
            {
                await foreach (AutomationJobStream item in _resource.GetTestJobStreamsAsync(filter).ConfigureAwait(false))
                {
                    result.Add(item.ConvertToLocalCopy());
                }
            }
            catch (Exception ex)
            {
                throw new CloudOperationException(ex.Message, ex);
            }

            return result;
        }


        /// <summary>
        /// Unlike Delete, suspend, resume and stop have no 404 handling, so a missing test job
        /// surfaces as CloudOperationException.
        /// </summary>
        public async Task ResumeTestJob()
        {
            try
            {
                await _resource.ResumeTestJobAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw new CloudOperationException(ex.Message, ex);
            }
        }

        public async Task<RunbookTestJob> StartTestJob(
            string? runOn = null, 
            IDictionary<string, string>? parameters = null)
        {
            try
            {
                var content = new RunbookTestJobCreateContent
                {
                    RunOn = runOn
                };

                // Parameters are copied only when there is at least one entry; a null or empty
                // dictionary starts the job with none.
                if (parameters?.Any() == true)
                {
                    content.Parameters.AddRange(parameters);
                }

                Response<Azure.ResourceManager.Automation.Models.RunbookTestJob>? cloudTestJob = 
                    await _resource.CreateTestJobAsync(content).ConfigureAwait(false);
                return cloudTestJob.Value.ConvertToLocalCopy();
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
                await _resource.StopTestJobAsync().ConfigureAwait(false);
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
                await _resource.SuspendTestJobAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw new CloudOperationException(ex.Message, ex);
            }
        }
    }
}
