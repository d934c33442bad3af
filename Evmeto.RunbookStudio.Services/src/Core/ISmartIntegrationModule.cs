/*
 * Contract implemented by SmartIntegrationModule that passes either a design context or a finalize
 * context for an activity.
 */
using Evmeto.IntegrationModule.Discovery;

namespace Evmeto.RunbookStudio.Services.Core
{
    public interface ISmartIntegrationModule
    {
        void DesignActivity(IDesignContext context);

        void FinalizeActivity(IFinalizeContext context);
    }
}
