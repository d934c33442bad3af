/*
 * Name/value pair for a connection field.
 */
using EnsureThat;
using Sqo.Attributes;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// Name/value pair for ARM connections
    /// </summary>
    public class ConnectionFieldValue
    {
        public ConnectionFieldValue(string name, string value)
        {
            Name = name;
            // A null value becomes an empty string here; Name is stored as given, null included.
            Value = value ?? string.Empty;
        }

        public ConnectionFieldValue(ConnectionFieldValue other)
        {
            EnsureArg.IsNotNull(other, nameof(other));

            Name = other.Name;
            // Copied as stored, so a Value later set to null stays null.
            Value = other.Value;
        }

        /// <summary>
        /// Leaves both Name and Value null.
        /// </summary>
        public ConnectionFieldValue()
        {

        }

        public string Name { get; set; }

        /// <summary>
        /// Connection field value
        /// </summary>
        [Text]
        public string Value { get; set; }
    }
}
