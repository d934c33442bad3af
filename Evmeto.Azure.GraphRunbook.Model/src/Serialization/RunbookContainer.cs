/*
 * Immutable result of reading a serialized runbook's envelope: the schema version, an optional
 * runbook type and the still-encoded definition. Only this assembly can construct it.
 */
namespace Evmeto.Azure.GraphRunbook.Model.Serialization
{
    using System;

    public class RunbookContainer
    {
        internal RunbookContainer(Version schemaVersion, string runbookDefinition, RunbookType? runbookType = null)
        {
            this.SchemaVersion = schemaVersion;
            this.RunbookDefinition = runbookDefinition;
            this.RunbookType = runbookType;
        }

        public Version SchemaVersion { get; }

        /// <summary>
        /// Null for the 0.0 format and when the envelope carries no type.
        /// </summary>
        public RunbookType? RunbookType { get; }

        public string RunbookDefinition { get; }
    }
}
