using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Cloud
{
    /// <summary>
    /// Operations on one automation account as a whole, as opposed to its individual assets.
    /// </summary>
    public interface IAutomationAccountResourceClient
    {
        /// <summary>
        /// Starts a runbook job
        /// </summary>
        /// <param name="runbookName">The name of the runbook to start</param>
        /// <param name="runOn">The name of the hybrid runbook group to run on</param>
        /// <param name="parameters">The parameters to input into the runbook</param>
        Task<RunbookJob> StartJobAsync(string runbookName, string runOn, IDictionary<string, string>? parameters = null);

        /// <summary>
        /// Generate a new webhook URI
        /// WARNING: the URI cannot be retrieved again
        /// </summary>
        Task<Uri> GenerateWebhookUriAsync();

    }
}
