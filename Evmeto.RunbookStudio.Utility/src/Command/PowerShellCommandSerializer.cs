/*
 * Converts a PowerShellCommand to and from JSON with one shared settings object, so Deserialize
 * reads text written by Serialize under the same rules.
 */
using System.Collections.Generic;
using System.Management.Automation;
using Evmeto.RunbookStudio.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Evmeto.RunbookStudio.Utility.Command
{
    public static class PowerShellCommandSerializer
    {
        /// <summary>
        /// No $type names are written, each repeated object becomes an $id/$ref pair, and
        /// System.Version values are written as strings such as 1.2.3.4.
        /// </summary>
        private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.None,
            PreserveReferencesHandling = PreserveReferencesHandling.Objects,
            Converters = new List<JsonConverter>
            {
                new VersionConverter()
            }
        };

        public static PowerShellCommand Deserialize(string value)
        {
            return JsonConvert.DeserializeObject<PowerShellCommand>(value, SerializerSettings);
        }

        public static string Serialize(PowerShellCommand value)
        {
            return JsonConvert.SerializeObject(value, SerializerSettings);
        }
    }
}
