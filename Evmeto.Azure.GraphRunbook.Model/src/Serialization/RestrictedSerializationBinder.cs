/*
 * Controls how BinaryFormatter names types when writing a runbook and which types it may create
 * when reading one. On read, BindToType normalises the incoming assembly and type names and looks
 * them up in a fixed table keyed by InvariantTypeId. Any name not in the table raises
 * RunbookSerializationException. The table is built once from three sources: listed public types,
 * non-public framework comparers named by string, and one substitution of LinkStreamType by int.
 * On write, BindToName uses the override names from StringUtilities.
 */
namespace Evmeto.Azure.GraphRunbook.Model.Serialization
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Text.RegularExpressions;
    using Resources = Evmeto.Azure.GraphRunbook.Model.Resources;
    using Evmeto.Azure.GraphRunbook.Model.ExecutableView;
    using Evmeto.Azure.GraphRunbook.Model.Utilities;

    /// <summary>
    /// Binder for safe serialization between Orchestrator 2012 R2 and Azure Automation.
    /// </summary>
    public class RestrictedSerializationBinder : SerializationBinder
    {
        /// <summary>
        /// Prefix that incoming names carry in place of the Evmeto.Azure namespace; BindToType uses
        /// it both to recognise the model assembly and to rewrite type names.
        /// </summary>
        private const string ModelTypeNamespace = "Orchestrator";

        /// <summary>
        /// Each entry is keyed by its own assembly's simple name and full type name. A newly
        /// serialized model type, or a new generic collection of one, needs an entry here, or
        /// reading it will throw.
        /// </summary>
        private static readonly Type[] AccessibleTrustedTypes = new[]
        {
            typeof(Activity),
            typeof(ActivityName),
            typeof(ActivityOutputValueDescriptor),
            typeof(ActivityParameters),
            typeof(AutomationAssetName),
            typeof(AutomationCertificateValueDescriptor),
            typeof(AutomationConnectionValueDescriptor),
            typeof(AutomationCredentialValueDescriptor),
            typeof(AutomationVariableValueDescriptor),
            typeof(CommandActivity),
            typeof(CommandActivityType),
            typeof(Comment),
            typeof(Condition),
            typeof(ConditionMode),
            typeof(ConstantValueDescriptor),
            typeof(EmptyStringConstantValueDescriptor),
            typeof(GraphRunbook),
            typeof(InlineScriptActivity),
            typeof(InvocationActivity),
            typeof(InvokeRunbookActivity),
            typeof(InvokeRunbookActivityType),
            typeof(JunctionActivity),
            typeof(Link),
            typeof(LinkType),
            typeof(LinkStreamType),
            typeof(NullConstantValueDescriptor),
            typeof(Parameter),
            typeof(ParameterName),
            typeof(ParameterSet),
            typeof(PowerShellExpressionValueDescriptor),
            typeof(RunbookParameterValueDescriptor),
            typeof(WorkflowScriptActivity),
            typeof(List<Parameter>),
            typeof(List<Activity>),
            typeof(List<Link>),
            typeof(List<Comment>),
            typeof(List<ParameterSet>),
            typeof(List<string>),
            typeof(HashSet<ParameterSet>),
            typeof(HashSet<Parameter>),
            typeof(HashSet<string>),
            typeof(System.Collections.ObjectModel.Collection<ParameterSet>),
            typeof(System.Collections.ObjectModel.Collection<Parameter>),
            typeof(System.Collections.ObjectModel.Collection<string>),
            typeof(KeyValuePair<ParameterName, IValueDescriptor>),
            typeof(Dictionary<ParameterName, IValueDescriptor>),
        };

        ///
        /// These types are in .NET framework assemblies and not public, so instantiate them here as Tuples of containing assembly and type name
        ///
        private static readonly Tuple<Assembly, string>[] InaccessibleTrustedTypes = new[]
        {
            Tuple.Create(typeof(EqualityComparer<string>).Assembly, CreateGenericTypeName("System.Collections.Generic.ObjectEqualityComparer", typeof(ParameterName))),
            Tuple.Create(typeof(EqualityComparer<string>).Assembly, CreateGenericTypeName("System.Collections.Generic.GenericEqualityComparer", typeof(string))),
            Tuple.Create(typeof(EqualityComparer<string>).Assembly, CreateGenericTypeName("System.Collections.Generic.ObjectEqualityComparer", typeof(ParameterSet))),
            Tuple.Create(typeof(EqualityComparer<string>).Assembly, CreateGenericTypeName("System.Collections.Generic.ObjectEqualityComparer", typeof(Parameter)))
        };

        /// <summary>
        /// Static fields initialise in text order, so this must stay below both arrays; above them,
        /// GetTrustedTypes would read null arrays and type initialisation would fail.
        /// </summary>
        private static readonly IDictionary<InvariantTypeId, Type> AllTrustedTypes = GetTrustedTypes();

        public override void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            // The names written here are the ones BindToType receives when the stream is read, so
            // a change here must keep them resolvable there.
            typeName = StringUtilities.OverrideTypeName(serializedType);
            assemblyName = StringUtilities.OverrideAssemblyName(serializedType);
        }

        public override Type BindToType(string assemblyName, string typeName)
        {
            // Only an assembly name of the form <prefix>.GraphRunbook.Model, Version=a.b.c.d,
            // Culture=neutral, with the listed key token or null, is replaced by this assembly's
            // full name. Any other assembly name passes through unchanged.
            var mappedAssemblyName = new Regex(
                @"^"
                + ModelTypeNamespace
                + @"\.GraphRunbook\.Model, Version=\d+\.\d+\.\d+\.\d+, Culture=neutral, PublicKeyToken=(?:31bf3856ad364e35|null)$").Replace(
                    assemblyName, Assembly.GetExecutingAssembly().FullName);

            // Generic arguments lose their assembly details first. Then every occurrence of the
            // prefix is rewritten, including inside generic arguments, so
            // <prefix>.GraphRunbook.Model.Link becomes Evmeto.Azure.GraphRunbook.Model.Link.
            var mappedTypeName = StringUtilities.RemoveAssemblyDetailsFromGenericTypeArguments(typeName)
                .Replace(ModelTypeNamespace, "Evmeto.Azure");

            return BindToTypeInternal(mappedAssemblyName, mappedTypeName);
        }

        private static void AddAccessibleTrustedTypes(IDictionary<InvariantTypeId, Type> trustedTypes)
        {
            foreach (var type in AccessibleTrustedTypes)
            {
                var typeId = InvariantTypeId.Create(type.Assembly.GetName(), type.FullName);
                trustedTypes.Add(typeId, type);
            }
        }

        private static void AddInaccessibleTrustedTypes(IDictionary<InvariantTypeId, Type> trustedTypes)
        {
            foreach (var tuple in InaccessibleTrustedTypes)
            {
                var assembly = tuple.Item1;
                var typeName = tuple.Item2;
                var typeId = InvariantTypeId.Create(assembly.GetName(), typeName);
                // Type.GetType returns null when the name does not resolve; such an entry stays
                // with a null value, and BindToTypeInternal refuses it.
                trustedTypes.Add(typeId, GetType(assembly.FullName, typeName));
            }
        }

        private static void AddSubstitutedTrustedTypes(IDictionary<InvariantTypeId, Type> trustedTypes)
        {
            // LinkStreamType from the override assembly is substituted with an analogous primitive type.
            var streamType = typeof(LinkStreamType);
            // Unlike the other keys, the assembly part is the raw resource string, not an
            // AssemblyName.Name. A hit returns int, so the formatter creates an int for that
            // stream value.
            trustedTypes.Add(InvariantTypeId.Create(Resources.AssemblyOverride, streamType.FullName), typeof(int));
        }

        private Type BindToTypeInternal(string assemblyName, string typeName)
        {
            // Keying by the simple name means any version or key token of an allowed assembly is
            // accepted, as long as the type name matches.
            var assemblyNm = new AssemblyName(assemblyName);
            var typeId = InvariantTypeId.Create(assemblyNm, typeName);
            if (AllTrustedTypes.TryGetValue(typeId, out var type) && type != null)
            {
                return type;
            }
            
            throw new RunbookSerializationException(string.Format(Resources.NotAllowedToDeserializeType, typeName, assemblyName));
        }

        private static string CreateGenericTypeName(string genericName, params Type[] genericTypeArguments)
        {
            // For example, ("System.Collections.Generic.ObjectEqualityComparer", typeof(string))
            // gives System.Collections.Generic.ObjectEqualityComparer`1[[System.String]], the same
            // shape InvariantTypeId produces after stripping assembly details.
            var allTypeArguments = string.Join(",", genericTypeArguments.Select(type => "[" + type.FullName + "]"));
            return $"{genericName}`{genericTypeArguments.Length}[{allTypeArguments}]";
        }

        private static IDictionary<InvariantTypeId, Type> GetTrustedTypes()
        {
            // Dictionary.Add throws on a duplicate key, so two entries that reduce to the same id
            // make type initialisation fail, and every later use of the binder throws.
            var trustedTypes = new Dictionary<InvariantTypeId, Type>(AccessibleTrustedTypes.Length + InaccessibleTrustedTypes.Length);

            AddAccessibleTrustedTypes(trustedTypes);
            AddInaccessibleTrustedTypes(trustedTypes);
            AddSubstitutedTrustedTypes(trustedTypes);

            return trustedTypes;            
        }

        private static Type GetType(string assemblyName, string typeName)
        {
            return Type.GetType(typeName + ", " + assemblyName);
        }
    }
}
