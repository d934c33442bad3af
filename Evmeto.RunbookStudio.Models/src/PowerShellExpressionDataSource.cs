/*
 * Data source whose value is PowerShell expression text; visitors reach it through the Accept
 * pair.
 */
using EnsureThat;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// Takes the value from a PowerShell expression defined as a string e.g. "1",
    /// "(get-date).ToUniversalTime().ToString('S', [cultureinfo]::InvariantCulture) + 'Z'".
    /// </summary>
    public sealed class PowerShellExpressionDataSource : IDataSource
    {
        [JsonConstructor]
        public PowerShellExpressionDataSource(string expression = null)
        {
            // A null expression is stored as an empty string.
            Expression = expression ?? string.Empty;
        }

        public PowerShellExpressionDataSource(PowerShellExpressionDataSource other)
        {
            EnsureArg.IsNotNull(other, nameof(other));

            // Copied as stored, so a null set through the property stays null.
            Expression = other.Expression;
        }

        /// <summary>
        /// Expression evaluated as an immediate statement
        /// </summary>
        public string Expression { get; set; }

        /// <summary>
        /// Always the full name of string, whatever the expression yields.
        /// </summary>
        public string TypeName { get { return typeof(string).FullName; } }

        public void Accept(IDataSourceVisitor visitor)
        {
            // Throws on a null visitor before dispatching.
            Ensure.Any.IsNotNull(visitor, nameof(visitor));
            // Resolves to the visitor's PowerShellExpressionDataSource overload.
            visitor.Visit(this);
        }

        public T Accept<T>(IDataSourceVisitor<T> visitor)
        {
            Ensure.Any.IsNotNull(visitor, nameof(visitor));
            return visitor.Visit(this);
        }

        public override string ToString()
        {
            // A fixed label that leaves out the expression text.
            return "(PowerShell expression)";
        }
    }
}
