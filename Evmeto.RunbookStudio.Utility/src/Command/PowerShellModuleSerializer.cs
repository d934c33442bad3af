/*
 * Converts one PowerShellModule, or a sequence of them, to and from JSON with one shared settings
 * object.
 */
using System.Collections.Generic;
using Evmeto.RunbookStudio.Models;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Utility.Command
{
    public static class PowerShellModuleSerializer
    {
        /// <summary>
        /// Writes no $type names, and marks repeated objects with $id and refers back to them with
        /// $ref. No Version converter is needed here, because ToPowerShellModule stores the version
        /// as a string.
        /// </summary>
        private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.None,
            PreserveReferencesHandling = PreserveReferencesHandling.Objects
        };

        public static PowerShellModule DeserializeObject(string value)
        {
            return JsonConvert.DeserializeObject<PowerShellModule>(value, SerializerSettings);
        }

        /// <summary>
        /// Expects a JSON array, the shape that the IEnumerable overload of Serialize produces.
        /// </summary>
        public static IEnumerable<PowerShellModule> DeserializeObjects(string value)
        {
            return JsonConvert.DeserializeObject<IEnumerable<PowerShellModule>>(value, SerializerSettings);
        }

        public static string Serialize(IEnumerable<PowerShellModule> values)
        {
            return JsonConvert.SerializeObject(values, SerializerSettings);
        }

        public static string Serialize(PowerShellModule value)
        {
            return JsonConvert.SerializeObject(value, SerializerSettings);
        }
    }
}
