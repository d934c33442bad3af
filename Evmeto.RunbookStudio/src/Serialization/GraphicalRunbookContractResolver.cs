using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Serialization;

/// <summary>
/// This contract resolver is required to serialize a <see cref="IGraphicalRunbook"/>
/// to JSON to be embedded as a comment as part of the Azure graphical runbook schema.
/// </summary>
public class GraphicalRunbookContractResolver : DefaultContractResolver
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Performance", "CA1822:Mark members as static", Justification = "Not possible due to override.")]
    protected override JsonProperty CreateProperty([NotNull] System.Reflection.MemberInfo member, MemberSerialization memberSerialization)
    {
        var property = base.CreateProperty(member, memberSerialization);

        if (property.DeclaringType == typeof(Parameter))
        {
            switch (property.PropertyName)
            {
                case nameof(Parameter.Id):
                case nameof(Parameter.DisplayName):
                case nameof(Parameter.IsRequired):
                case nameof(Parameter.TypeName):
                    property.Ignored = false;
                    break;

                default:
                    property.Ignored = true;
                    break;
            }
        }

        return property;
    }
}
