using System;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Exceptions;
using Evmeto.RunbookStudio.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Evmeto.RunbookStudio.Serialization
{
    /// <summary>
    /// Reads and writes the local graphical runbook format (.runbook): the runbook model as JSON with
    /// the type names of its activities, data sources and conditions. The same text is embedded as a
    /// comment in the cloud graphical runbook.
    /// </summary>
    public sealed class LocalRunbookSerializer : RunbookSerializerBase
    {
        private static readonly JsonSerializerSettings WriteSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ContractResolver = new GraphicalRunbookContractResolver(),
            Converters = { new SmartActivityConverter() },
            Formatting = Formatting.Indented
        };

        // SmartActivityConverter is write-only, so reading goes without it.
        private static readonly JsonSerializerSettings ReadSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ContractResolver = new GraphicalRunbookContractResolver(),
            SerializationBinder = new ModelsSerializationBinder()
        };

        public override IRunbook Deserialize(string content)
        {
            Ensure.String.IsNotNullOrWhiteSpace(content, nameof(content));

            try
            {
                return JsonConvert.DeserializeObject<GraphicalRunbook>(content, ReadSettings);
            }
            catch (JsonException ex)
            {
                throw new InvalidRunbookException($"The runbook could not be read. {ex.Message}");
            }
        }

        public override string Serialize(IRunbook runbook)
        {
            Ensure.Any.IsNotNull(runbook, nameof(runbook));

            return JsonConvert.SerializeObject(runbook, typeof(GraphicalRunbook), WriteSettings);
        }

        /// <summary>
        /// Binds the fixed type names written by <see cref="SmartActivityConverter"/>
        /// ("Evmeto.RunbookStudio.Models.Runbook.X, Evmeto.RunbookStudio.Models.Runbook") to the
        /// model types.
        /// </summary>
        private sealed class ModelsSerializationBinder : DefaultSerializationBinder
        {
            private const string LegacyNamespace = "Evmeto.RunbookStudio.Models.Runbook";

            public override Type BindToType(string assemblyName, string typeName)
            {
                if (assemblyName == LegacyNamespace && typeName.StartsWith(LegacyNamespace + ".", StringComparison.Ordinal))
                {
                    return typeof(IRunbook).Assembly.GetType("Evmeto.RunbookStudio.Models." + typeName.Substring(LegacyNamespace.Length + 1), true);
                }

                return base.BindToType(assemblyName, typeName);
            }
        }
    }
}
