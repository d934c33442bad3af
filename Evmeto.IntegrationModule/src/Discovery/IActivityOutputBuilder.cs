using System;

namespace Evmeto.IntegrationModule.Discovery
{
    /// <summary>
    /// Describes an output property of the activity.
    /// </summary>
    public interface IActivityOutputBuilder
    {
        IActivityOutputBuilder WithDataType(Type value);

        IActivityOutputBuilder WithDescription(string value);

        IActivityOutputBuilder WithDisplayName(string value);
    }
}
