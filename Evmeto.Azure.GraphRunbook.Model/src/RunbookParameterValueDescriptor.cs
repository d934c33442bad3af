/*
 * Value descriptor that refers to a runbook parameter by name; visitors receive it through Accept
 * like the other descriptors.
 */
namespace Evmeto.Azure.GraphRunbook.Model
{
    using System;
    using Evmeto.Azure.GraphRunbook.Model.ExecutableView;
    using Evmeto.Azure.GraphRunbook.Model.Utilities;

    [Serializable]
    public class RunbookParameterValueDescriptor : IRunbookParameterValueDescriptor
    {
        /// <summary>
        /// The string is wrapped in a ParameterName first, so the null check below applies to that
        /// wrapper rather than to the string itself.
        /// </summary>
        public RunbookParameterValueDescriptor(string parameterName) : this(new ParameterName(parameterName))
        {
        }

        public RunbookParameterValueDescriptor(ParameterName parameterName)
        {
            this.ParameterName = EnsureThat.Ensure.Any.IsNotNull(parameterName, nameof(parameterName));
        }

        public ParameterName ParameterName { get; private set; }

        public void Accept(IValueDescriptorVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
