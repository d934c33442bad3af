using System;

namespace Evmeto.IntegrationModule.Discovery
{
    /// <summary>
    /// Sets the value of one command parameter.
    /// </summary>
    public interface ICommandParameterBuilder
    {
        /// <summary>
        /// Takes the value the user set for the activity parameter of this id.
        /// </summary>
        ICommandActivityBuilder ToParameter(string name);

        ICommandActivityBuilder ToParameter(string name, IFormatProvider formatProvider);

        ICommandActivityBuilder ToConstantValue(object value);

        ICommandActivityBuilder ToPowerShellExpression(string expression);

        ICommandActivityBuilder ToFilterExpression(IFormatProvider formatProvider);

        ICommandActivityBuilder ToHashTableExpression(IFormatProvider formatProvider);

        /// <summary>
        /// Limits the hashtable expression to the dynamic parameters with this tag.
        /// </summary>
        ICommandParameterBuilder UsingTag(string name);
    }
}
