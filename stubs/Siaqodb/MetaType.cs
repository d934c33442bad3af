// Stand-in for Siaqodb (not served by any registry here): a stored type and its objects.
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Sqo
{
    /// <summary>
    /// A type as the store holds it: its name ("Namespace.Type, Assembly"), the fields written
    /// when its objects were last stored, and its objects by OID (each kept in a file of its own).
    /// </summary>
    public sealed class MetaType
    {
        /// <summary>
        /// Full name of the type and name of its assembly.
        /// </summary>
        [JsonProperty]
        public string Name { get; internal set; }

        /// <summary>
        /// Stored field names with the names of their types.
        /// </summary>
        [JsonProperty]
        public Dictionary<string, string> Fields { get; internal set; } = new Dictionary<string, string>();

        [JsonProperty]
        internal int LastOid { get; set; }

        [JsonIgnore]
        internal SortedDictionary<int, JObject> Objects { get; set; } = new SortedDictionary<int, JObject>();
    }
}
