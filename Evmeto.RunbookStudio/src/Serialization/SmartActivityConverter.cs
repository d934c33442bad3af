/*
 * Writes a SmartActivity to JSON by hand in a fixed property order, starting with a hard-coded
 * $type name, and refuses to read it back. Scalar properties go straight to the writer, while
 * nested values such as Position, Parameters and Filters go through the serializer so its settings
 * and any other registered converters apply. The activity object then ends with a Design object
 * built from the activity's design metadata. That metadata is trimmed against the activity's own
 * data: a design filter is kept only if the activity has a filter with the same Id, and a
 * non-cascading parameter only if it is required or already has a value.
 */
using System;
using System.Linq;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models;
using MoreLinq;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Serialization
{
    public sealed class SmartActivityConverter : JsonConverter<SmartActivity>
    {
        public SmartActivityConverter()
        {
        }

        /// <summary>
        /// Throws through Ensure if the writer, value or serializer is null, before anything is
        /// written, so a failed check leaves no partial object.
        /// </summary>
        public override void WriteJson(JsonWriter writer, SmartActivity value, JsonSerializer serializer)
        {
            Ensure.Any.IsNotNull(writer, nameof(writer));
            Ensure.Any.IsNotNull(value, nameof(value));
            Ensure.Any.IsNotNull(serializer, nameof(serializer));

            writer.WriteStartObject();
            writer.WritePropertyName("$type");
            writer.WriteValue("Evmeto.RunbookStudio.Models.Runbook.SmartActivity, Evmeto.RunbookStudio.Models.Runbook");

            writer.WritePropertyName("Id");
            writer.WriteValue(value.Id);

            writer.WritePropertyName("IsEnabled");
            writer.WriteValue(value.IsEnabled);

            writer.WritePropertyName("Description");
            writer.WriteValue(value.Description);

            writer.WritePropertyName("Name");
            writer.WriteValue(value.Name);

            writer.WritePropertyName("StrokeColor");
            writer.WriteValue(value.StrokeColor);

            writer.WritePropertyName("IsCheckpoint");
            writer.WriteValue(value.IsCheckpoint);

            writer.WritePropertyName("Position");
            serializer.Serialize(writer, value.Position);

            writer.WritePropertyName("LoopExitCondition");
            serializer.Serialize(writer, value.LoopExitCondition);

            writer.WritePropertyName("LoopDelay");
            writer.WriteValue(value.LoopDelay);

            writer.WritePropertyName("Parameters");
            serializer.Serialize(writer, value.Parameters);

            writer.WritePropertyName("CustomParameters");
            writer.WriteValue(value.CustomParameters);

            writer.WritePropertyName("ExceptionsToErrors");
            writer.WriteValue(value.ExceptionsToErrors);

            writer.WritePropertyName("ActivityType");
            serializer.Serialize(writer, value.ActivityType);

            writer.WritePropertyName("ConnectionId");
            writer.WriteValue(value.ConnectionId);

            writer.WritePropertyName("SmartValues");
            serializer.Serialize(writer, value.SmartValues);

            writer.WritePropertyName("Filters");
            serializer.Serialize(writer, value.Filters);

            // Emitted as the last property, inside the activity object, so it must run before
            // WriteEndObject closes that object.
            WriteSmartDesign(writer, value);

            writer.WriteEndObject();
        }

        /// <summary>
        /// The nested object always holds four arrays in this order: Parameters, Filters, Outputs,
        /// OutputTypes. An empty source collection still produces an empty array rather than
        /// omitting the key.
        /// </summary>
        private static void WriteSmartDesign(JsonWriter writer, SmartActivity value)
        {
            writer.WritePropertyName("Design");
            writer.WriteStartObject();

            WriteParameters(writer, value);
            WriteFilters(writer, value);
            WriteOutputs(writer, value);
            WriteOutputTypes(writer, value);
            
            writer.WriteEndObject();
        }

        /// <summary>
        /// Every design output is written with only its Id and DisplayName, without filtering
        /// against the activity.
        /// </summary>
        private static void WriteOutputs(JsonWriter writer, SmartActivity activity)
        {
            writer.WritePropertyName("Outputs");
            writer.WriteStartArray();

            foreach (var output in activity.Design.Outputs)
            {
                writer.WriteStartObject();

                writer.WritePropertyName("Id");
                writer.WriteValue(output.Id);

                writer.WritePropertyName("DisplayName");
                writer.WriteValue(output.DisplayName);

                writer.WriteEndObject();
            }

            writer.WriteEndArray();
        }

        private static void WriteOutputTypes(JsonWriter writer, SmartActivity activity)
        {
            writer.WritePropertyName("OutputTypes");
            writer.WriteStartArray();

            // Each entry is written as a plain JSON value, not as an object.
            foreach (var outputType in activity.Design.OutputTypes)
            {
                writer.WriteValue(outputType);
            }

            writer.WriteEndArray();
        }

        private static void WriteFilters(JsonWriter writer, SmartActivity value)
        {
            writer.WritePropertyName("Filters");
            writer.WriteStartArray();

            // DistinctBy must run before ToDictionary, because ToDictionary throws on a repeated
            // key. For example, two activity filters with Id 5 become a single key, 5. The
            // dictionary serves only as a lookup set, so its true values are never read.
            var filterValues = value
                .Filters
                .DistinctBy(x => x.Id)
                .ToDictionary(x => x.Id, a => true);

            // Output follows the design's order, not the activity's. For example, activity filter
            // Ids {3, 1} and design filters {1, 2, 3} write design filters 1 and 3 in that order,
            // and a repeated design Id is written each time.
            foreach (var filter in value
                .Design
                .Filters
                .Where(x => filterValues.ContainsKey(x.Id)))
            {
                writer.WriteStartObject();

                writer.WritePropertyName("Id");
                writer.WriteValue(filter.Id);

                writer.WritePropertyName("DisplayName");
                writer.WriteValue(filter.DisplayName);

                writer.WritePropertyName("Relations");
                writer.WriteValue(filter.Relations);

                writer.WritePropertyName("TypeName");
                writer.WriteValue(filter.TypeName);

                writer.WriteEndObject();
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// All cascading parameters are written first and all non-cascading ones second, each group
        /// keeping the design's order.
        /// </summary>
        private static void WriteParameters(JsonWriter writer, SmartActivity activity)
        {
            writer.WritePropertyName("Parameters");
            writer.WriteStartArray();

            foreach (var parameter in
                activity
                    .Design
                    .Parameters
                    .Where(x => x.IsCascading)
            )
            {
                // Cascading entries are written whether or not the activity holds a value for
                // them. They carry DefaultValue but no TypeName, and IsDynamic is forced to false.
                writer.WriteStartObject();

                writer.WritePropertyName("Id");
                writer.WriteValue(parameter.Id);

                writer.WritePropertyName("DisplayName");
                writer.WriteValue(parameter.DisplayName);

                writer.WritePropertyName("DefaultValue");
                writer.WriteValue(parameter.DefaultValue);

                writer.WritePropertyName("IsDynamic");
                writer.WriteValue(false);

                writer.WritePropertyName("IsCascading");
                writer.WriteValue(true);

                writer.WritePropertyName("IsRequired");
                writer.WriteValue(parameter.IsRequired);

                writer.WriteEndObject();
            }

            foreach (var parameter in
                activity
                    .Design
                    .Parameters
                    .Where(x => !x.IsCascading)
            )
            {
                // Only serialize the value if it's required by the smart design
                // or the value exists

                if (!parameter.IsRequired && !activity.Parameters.ContainsKey(parameter.Id))
                {
                    // For example, an optional parameter "Timeout" with no key in
                    // activity.Parameters is skipped, while a required one is written even when
                    // the activity has no value for it.
                    continue;
                }
                
                writer.WriteStartObject();

                writer.WritePropertyName("Id");
                writer.WriteValue(parameter.Id);

                writer.WritePropertyName("DisplayName");
                writer.WriteValue(parameter.DisplayName);

                // Unlike cascading entries, these carry TypeName and the design's own IsDynamic
                // flag but no DefaultValue.
                writer.WritePropertyName("TypeName");
                writer.WriteValue(parameter.TypeName);

                writer.WritePropertyName("IsDynamic");
                writer.WriteValue(parameter.IsDynamic);

                writer.WritePropertyName("IsCascading");
                writer.WriteValue(false);

                writer.WritePropertyName("IsRequired");
                writer.WriteValue(parameter.IsRequired);

                writer.WriteEndObject();
            }


            writer.WriteEndArray();
        }

        /// <summary>
        /// Reading is not implemented, so any attempt to deserialize a SmartActivity through this
        /// converter throws NotSupportedException.
        /// </summary>
        public override SmartActivity ReadJson(JsonReader reader, Type objectType,
            SmartActivity existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
