using System.Collections.Generic;

namespace Evmeto.RunbookStudio.Database
{
    /// <summary>
    /// A type stored in the object database, as it was last stored.
    /// </summary>
    public sealed class DatabaseObjectType
    {
        public DatabaseObjectType(string name, IReadOnlyDictionary<string, string> fields)
        {
            Name = name;
            Fields = fields;
        }

        /// <summary>
        /// Full name of the type followed by ", " and its assembly name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Stored field names (e.g. "_tags") with the names of their types.
        /// </summary>
        public IReadOnlyDictionary<string, string> Fields { get; }
    }
}
