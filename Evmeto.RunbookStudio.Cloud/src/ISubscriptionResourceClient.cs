using System.Collections.Generic;
using System.Threading.Tasks;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Cloud
{
    /// <summary>
    /// Queries within one subscription.
    /// </summary>
    public interface ISubscriptionResourceClient
    {
        /// <summary>
        /// Gets the automation accounts in the subscription
        /// </summary>
        Task<IList<AutomationAccount>> GetAutomationAccounts();

    }
}
