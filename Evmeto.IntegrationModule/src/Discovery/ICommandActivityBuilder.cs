namespace Evmeto.IntegrationModule.Discovery
{
    /// <summary>
    /// Sets the parameter set and parameters of the command an activity becomes.
    /// </summary>
    public interface ICommandActivityBuilder
    {
        ICommandActivityBuilder UseParameterSet(string name);

        ICommandParameterBuilder SetParameter(string name);
    }
}
