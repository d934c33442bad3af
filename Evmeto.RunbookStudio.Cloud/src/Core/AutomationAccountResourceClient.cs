/*
 * Wraps one Azure Automation account resource so callers can create a webhook URI and start
 * runbook jobs on it. Both public methods catch any exception, including ones raised while
 * converting the result, and rethrow it as CloudOperationException with the same message and the
 * original as inner exception.
 */
using Azure.ResourceManager.Automation;
using Azure.ResourceManager.Automation.Models;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Evmeto.RunbookStudio.Cloud.Core
{
    public sealed class AutomationAccountResourceClient : IAutomationAccountResourceClient
    {
        private readonly AutomationAccountResource _resource;

        public AutomationAccountResourceClient(AutomationAccountResource resource)
        {
            _resource = Ensure.Any.IsNotNull(resource, nameof(resource));
        }

        ///<inheritdoc />
        public async Task<Uri> GenerateWebhookUriAsync()
        {
            try
            {
                // The SDK result is cast to string and parsed into a Uri; a malformed value throws
                // UriFormatException, which the catch below wraps.
                var result = (string)await _resource.GenerateUriWebhookAsync().ConfigureAwait(false);
                return new Uri(result);
            }
            catch (Exception ex)
            {
                throw new CloudOperationException(ex.Message, ex);
            }
        }

        ///<inheritdoc />
        /// <exception cref="CloudOperationException"></exception>
        public async Task<RunbookJob> StartJobAsync(string runbookName, string runOn, IDictionary<string, string> parameters = null)
        {
            try
            {
                // Each call gets a fresh GUID in "D" form (hex digits with hyphens) as the job
                // name, so repeated starts create separate jobs instead of updating one.
                var jobName = Guid.NewGuid().ToString("D");
                var content = GetCreateOrUpdateContent(runbookName, runOn, parameters);
                // WaitUntil.Started lets the call return once the create operation is accepted,
                // not when the runbook finishes.
                var result = await _resource.GetAutomationJobs().CreateOrUpdateAsync(Azure.WaitUntil.Started, jobName, content).ConfigureAwait(false);
                var job = Ensure.Any.HasData(result.Value);
                return job.ConvertToLocalCopy();
            }
            catch (Exception ex)
            {
                throw new CloudOperationException(ex.Message, ex);
            }
        }

        private static AutomationJobCreateOrUpdateContent GetCreateOrUpdateContent(string runbookName, string runOn,
            IDictionary<string, string> parameters = null)
        {
            var properties = new AutomationJobCreateOrUpdateContent
            {
                RunbookName = runbookName,
                RunOn = runOn,
            };

            // A null dictionary leaves the content's parameter collection as created; otherwise
            // every entry is copied into it.
            if (parameters != null)
            {
                properties.Parameters.AddRange(parameters);
            }

            return properties;
        }
    }
}
