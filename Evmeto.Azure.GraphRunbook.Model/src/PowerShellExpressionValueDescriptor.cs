/*
 * Holds a PowerShell expression string as a value descriptor and hands itself to a visitor, which
 * picks the Visit overload for this type.
 */
namespace Evmeto.Azure.GraphRunbook.Model
{
    using System;
    using Evmeto.Azure.GraphRunbook.Model.ExecutableView;
    using Evmeto.Azure.GraphRunbook.Model.Utilities;

    [Serializable]
    public class PowerShellExpressionValueDescriptor : IPowerShellExpressionValueDescriptor
    {
        private string expression;

        public PowerShellExpressionValueDescriptor(string expression)
        {          
            this.Expression = expression;
        }

        public string Expression
        {
            get
            {
                return this.expression;
            }
            // Every assignment passes through this check, so a null expression throws at
            // construction and the property is never null afterwards.
            private set
            {
                this.expression = EnsureThat.Ensure.Any.IsNotNull(value, nameof(value));
            }
        }

        public void Accept(IValueDescriptorVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
