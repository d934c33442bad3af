/*
 * Helpers for types that do their own serialization. Serialize copies every serializable field of
 * an object into SerializationInfo under the field's name and labels the entry with override
 * assembly and type names. Deserialize copies entries back into fields of the same name.
 */
namespace Evmeto.Azure.GraphRunbook.Model.Utilities
{
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization;

    internal static class SerializationInfoEx
    {
        public static void Deserialize<T>(this T destination, SerializationInfo info, StreamingContext context) where T : class
        {
            EnsureThat.Ensure.Any.IsNotNull(info, nameof(info));
            EnsureThat.Ensure.Any.IsNotNull(destination, nameof(destination));

            var members = FormatterServices.GetSerializableMembers(EnsureThat.Ensure.Any.IsNotNull(destination, nameof(destination)).GetType()).ToDictionary(x => x.Name, x => x);

            foreach (var member in info)
            {
                // Entries with no matching serializable member are ignored, and matched members
                // that are not fields are skipped, so a renamed field silently keeps its default
                // value.
                if (members.TryGetValue(member.Name, out var property))
                {
                    var field = property as FieldInfo;
                    field?.SetValue(destination, member.Value);
                }
            }
        }

        public static void Serialize(this object source, SerializationInfo info, StreamingContext context)
        {
            var sourceType = EnsureThat.Ensure.Any.IsNotNull(source, nameof(source)).GetType();

            EnsureThat.Ensure.Any.IsNotNull(info, nameof(info));
            // These names, not the real ones, are what the reading side's binder receives for this
            // object.
            info.AssemblyName = Resources.AssemblyOverride;
            info.FullTypeName = StringUtilities.OverrideTypeName(sourceType);

            var members = FormatterServices.GetSerializableMembers(sourceType, context).OfType<FieldInfo>();

            foreach (var field in members)
            {
                var value = field.GetValue(source);

                info.AddValue(field.Name, value);
            }
        }
    }
}
