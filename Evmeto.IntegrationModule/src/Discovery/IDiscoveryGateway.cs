namespace Evmeto.IntegrationModule.Discovery
{
    /// <summary>
    /// The entry point of an integration module's discovery assembly: designs a smart activity's
    /// parameters, filters and outputs, and finalizes it into a command activity.
    /// </summary>
    public interface IDiscoveryGateway
    {
        /// <summary>
        /// Describes the activity's parameters, filters and outputs for the values set so far.
        /// </summary>
        void DesignActivity(IDesignContext context);

        /// <summary>
        /// Sets the command's parameter set and parameters from the values the user chose.
        /// </summary>
        void FinalizeActivity(IFinalizeContext context);
    }
}
