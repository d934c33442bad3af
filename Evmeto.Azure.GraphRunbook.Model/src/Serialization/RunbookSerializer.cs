/*
 * Converts a GraphRunbook to and from text. Writing binary-formats the runbook and base64-encodes
 * it; for the 1.x format the result is wrapped in a JSON envelope with a schema version and an
 * optional runbook type. Reading looks at the first non-blank character: a brace means the
 * envelope, anything else means the whole string is a bare 0.0 base64 payload.
 * DeserializeRunbookContainer and GetRunbook can be called separately so the container can be
 * inspected before decoding. Both formats end in the same base64 and BinaryFormatter path, with
 * RestrictedSerializationBinder used in both directions.
 */
namespace Evmeto.Azure.GraphRunbook.Model.Serialization
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;
    using Newtonsoft.Json;

    public static class RunbookSerializer
    {
        /// <summary>
        /// Parses as Version 1.10, whose major part 1 is what GetRunbook accepts; a different major
        /// would make files written here unreadable by GetRunbook.
        /// </summary>
        private const string CurrentSchemaVersion = "1.10";

        /// <summary>
        /// Converts the GraphRunbook object to string format.
        /// </summary>
        /// <param name="runbook">The runbook to serialize.</param>
        /// <returns>The string representation of the runbook object.</returns>
        public static string Serialize(GraphRunbook runbook)
        {
            return SerializeToV1(runbook);
        }

        public static string Serialize(GraphRunbook runbook, RunbookType runbookType)
        {
            return SerializeToV1(runbook, runbookType);
        }

        /// <summary>
        /// Returns the GraphRunbook object from the string.
        /// </summary>
        /// <param name="serialized">The serialized runbook.</param>
        /// <returns>The runbook object.</returns>
        public static GraphRunbook Deserialize(string serialized)
        {
            return GetRunbook(DeserializeRunbookContainer(serialized));
        }

        /// <summary>
        /// Returns a RunbookContainer object from the string. Use this in conjunction with GetRunbook() allow access to whether
        /// the the runbook is a graph or textual runbook before deserializing the runbook.
        /// </summary>
        /// <param name="serialized">The serialized runbook.</param>
        /// <returns>The RunbookContainer</returns>
        public static RunbookContainer DeserializeRunbookContainer(string serialized)
        {
            // This check also ensures IsPostV0SchemaUnchecked finds a non-blank character; an
            // all-blank string would otherwise make First throw.
            EnsureThat.Ensure.String.IsNotNullOrWhiteSpace(serialized, nameof(serialized));

            if (IsPostV0SchemaUnchecked(serialized))
            {
                return DeserializeRunbookContainerFromPostV0(serialized);
            }

            return DeserializeRunbookContainerFromV0(serialized);
        }

        /// <summary>
        /// Returns the GraphRunbook object from a RunbookContainer. 
        /// </summary>
        /// <param name="container">The runbook container containing the serialized runbook.</param>
        /// <returns>The runbook object.</returns>
        /// <exception cref="RunbookSerializationException">The runbook data could not be deserialized into a graph runbook.</exception>
        public static GraphRunbook GetRunbook(RunbookContainer container)
        {
            // Version 0.0 and any 1.x decode the same way. Other versions, such as 0.1 or 2.0,
            // throw, so a new major must be added here before it can be read.
            switch (container.SchemaVersion.Major)
            {
                case var major when major == 0 && container.SchemaVersion.Minor == 0:
                    return GetGraphRunbookFromRunbookDefinition(container);

                case 1:
                    return GetGraphRunbookFromRunbookDefinition(container);

                default:
                    throw new RunbookSerializationException(
                        string.Format(Resources.UnknownRunbookSchemaVersion, container.SchemaVersion));
            }
        }

        /// <summary>
        /// Indicates whether the runbook data's schema version is 1.0 or later.
        /// </summary>
        /// <param name="serialized">The serialized runbook.</param>
        /// <returns>true if the runbook data is from schema version 1.0 or later; otherwise, false.</returns>
        public static bool IsPostV0Schema(string serialized)
        {
            // Empty and blank input also throw ArgumentNullException, since the unchecked test
            // needs at least one non-blank character.
            if (string.IsNullOrWhiteSpace(serialized))
            {
                throw new ArgumentNullException(nameof(serialized));
            }

            return IsPostV0SchemaUnchecked(serialized);
        }

        public static string SerializeToV0(GraphRunbook runbook)
        {
            // Produces the bare base64 payload with no envelope; reading treats it as 0.0 because
            // base64 text never starts with a brace.
            return ToBase64String(runbook);
        }

        internal static string SerializeToV1(GraphRunbook runbook, RunbookType? runbookType = null)
        {
            // RunbookType is written as the enum name, or as null when not given.
            var container = new JsonSerializableRunbookContainer
            {
                SchemaVersion = CurrentSchemaVersion,
                RunbookType = runbookType?.ToString(),
                RunbookDefinition = ToBase64String(runbook)
            };

            return JsonConvert.SerializeObject(container);
        }

        private static RunbookContainer DeserializeRunbookContainerFromPostV0(string serialized)
        {
            // The signature block is cut off first, so only the envelope text reaches the JSON
            // parser.
            var container = DeserializeFromJson(RemovePowerShellAuthenticodeSignature(serialized));
            var runbookType = GetRunbookType(container);

            return new RunbookContainer(ParseSchemaVersion(container.SchemaVersion), container.RunbookDefinition, runbookType);
        }

        private static RunbookContainer DeserializeRunbookContainerFromV0(string serialized)
        {
            // The whole input is the definition, and no runbook type is known.
            return new RunbookContainer(new Version(0, 0), serialized);
        }

        private static GraphRunbook GetGraphRunbookFromRunbookDefinition(RunbookContainer container)
        {
            // A missing or blank definition is reported as a data error rather than failing inside
            // base64 decoding.
            if (string.IsNullOrWhiteSpace(container.RunbookDefinition))
            {
                throw new RunbookSerializationException(Resources.NoRunbookDefinition);
            }

            return FromBase64String(container.RunbookDefinition);
        }

        private static RunbookType? GetRunbookType(JsonSerializableRunbookContainer container)
        {
            if (container.RunbookType == null)
            {
                return null;
            }

            // Names match without regard to case; an unmatched name throws instead of being
            // ignored.
            if (!Enum.TryParse<RunbookType>(container.RunbookType, ignoreCase: true, out var runbookType))
            {
                throw new RunbookSerializationException(string.Format(Resources.UnknownRunbookType, container.RunbookType));
            }

            return runbookType;
        }

        private static bool IsPostV0SchemaUnchecked(string serialized)
        {
            // The first non-whitespace character decides the format, so leading spaces or newlines
            // before the JSON are allowed.
            return serialized.First(c => !char.IsWhiteSpace(c)) == '{';
        }

        /// <summary>
        /// Failures of these three kinds are rethrown as RunbookSerializationException, with the
        /// original exception as the inner one.
        /// </summary>
        private static JsonSerializableRunbookContainer DeserializeFromJson(string jsonString)
        {
            try
            {
                return JsonConvert.DeserializeObject<JsonSerializableRunbookContainer>(jsonString);
            }
            catch (ArgumentException exception)
            {
                throw new RunbookSerializationException(Resources.InvalidRunbookData, exception);
            }
            catch (FormatException exception)
            {
                throw new RunbookSerializationException(Resources.InvalidRunbookData, exception);
            }
            catch (InvalidOperationException exception)
            {
                throw new RunbookSerializationException(Resources.InvalidRunbookData, exception);
            }
        }

        private static Version ParseSchemaVersion(string value)
        {
            // Version.Parse needs at least major.minor, so "1" throws ArgumentException and "1.x"
            // throws FormatException; both are reported as an unknown schema version.
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new RunbookSerializationException(Resources.NoRunbookSchemaVersion);
            }

            try
            {                
                return Version.Parse(value);
            }
            catch (ArgumentException exception)
            {
                throw new RunbookSerializationException(
                    string.Format(Resources.UnknownRunbookSchemaVersion, value),
                    exception);
            }
            catch (FormatException exception)
            {
                throw new RunbookSerializationException(
                    string.Format(Resources.UnknownRunbookSchemaVersion, value),
                    exception);
            }
            catch (OverflowException exception)
            {
                throw new RunbookSerializationException(
                    string.Format(Resources.UnknownRunbookSchemaVersion, value),
                    exception);
            }
        }

        private static int? PowerShellAuthenticodeSignatureIndex(string serialized)
        {
            // Searches from the end, first for the closing marker and then for the opening one;
            // each must be preceded by CRLF, and case is ignored.
            var endOfSignature = serialized.LastIndexOf(
                "\r\n# SIG # End signature block", StringComparison.OrdinalIgnoreCase);
            if (endOfSignature == -1)
            {
                return null;
            }

            var beginOfSignature = serialized.LastIndexOf(
                "\r\n# SIG # Begin signature block", StringComparison.OrdinalIgnoreCase);
            if (beginOfSignature == -1)
            {
                return null;
            }

            // For {…}\r\n# SIG # Begin signature block…\r\n# SIG # End signature block, the index
            // of the CR before Begin is returned. A lone marker, or markers in reversed order,
            // yields null.
            if (beginOfSignature <= endOfSignature)
            {
                return beginOfSignature;
            }

            return null;
        }

        private static string RemovePowerShellAuthenticodeSignature(string serialized)
        {
            if (string.IsNullOrEmpty(serialized))
            {
                return serialized;
            }

            var signatureBeginIndex = PowerShellAuthenticodeSignatureIndex(serialized);

            if (signatureBeginIndex.HasValue)
            {
                // Everything from the CR before the opening marker onward is dropped.
                return serialized.Substring(0, signatureBeginIndex.Value);
            }

            return serialized;
        }

        /// <summary>
        /// Shape of the JSON envelope. All three values stay strings and are checked after parsing
        /// by ParseSchemaVersion and GetRunbookType.
        /// </summary>
        private class JsonSerializableRunbookContainer
        {
            public string RunbookDefinition { get; set; }

            public string RunbookType { get; set; }

            public string SchemaVersion { get; set; }
        }

        internal static string ToBase64String(GraphRunbook runbook)
        {
            using (var stream = new MemoryStream())
            {
                ToStream(runbook, stream);
                // GetBuffer returns the whole internal array, which can be longer than the data,
                // so only the first Length bytes are encoded.
                return Convert.ToBase64String(stream.GetBuffer(), 0, (int)stream.Length);
            }
        }

        private static GraphRunbook FromBase64String(string serialized)
        {
            try
            {
                // FormatException comes from bad base64, InvalidCastException from a root object
                // that is not a GraphRunbook, and SerializationException from the formatter; each
                // is wrapped with the same message.
                using (var stream = new MemoryStream(Convert.FromBase64String(serialized)))
                {
                    return FromStream(stream);
                }
            }
            catch (InvalidCastException exception)
            {
                throw new RunbookSerializationException(Resources.InvalidRunbookData, exception);
            }
            catch (FormatException exception)
            {
                throw new RunbookSerializationException(Resources.InvalidRunbookData, exception);
            }
            catch (SerializationException exception)
            {
                throw new RunbookSerializationException(Resources.InvalidRunbookData, exception);
            }
        }

        private static GraphRunbook FromStream(Stream stream)
        {
            // The binder limits which types may be created; a type outside its table throws from
            // the binder.
            var formatter = new BinaryFormatter { Binder = new RestrictedSerializationBinder() };
            return (GraphRunbook)formatter.Deserialize(stream);
        }

        private static void ToStream(GraphRunbook runbook, Stream stream)
        {
            // The binder also sets the names written for each type, which keeps writing in step
            // with reading.
            var formatter = new BinaryFormatter { Binder = new RestrictedSerializationBinder() };
            formatter.Serialize(stream, runbook);
        }
    }
}
