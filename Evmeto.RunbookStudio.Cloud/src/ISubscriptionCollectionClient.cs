using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Cloud
{
    /// <summary>
    /// Lists the subscriptions of the connected tenant, merged with their stored copies; single-item
    /// operations are not supported.
    /// </summary>
    public interface ISubscriptionCollectionClient : IAutomationCollectionClient<Subscription>
    {
    }
}
