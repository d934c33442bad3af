using EnsureThat;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Serialization
{
    /// <summary>
    /// Reads and writes script runbooks (.ps1, .py): the file content is the script itself.
    /// </summary>
    public sealed class ScriptedRunbookSerializer : RunbookSerializerBase
    {
        private readonly RunbookType _runbookType;

        public ScriptedRunbookSerializer(RunbookType runbookType)
        {
            _runbookType = runbookType;
        }

        public override IRunbook Deserialize(string content)
        {
            Ensure.Any.IsNotNull(content, nameof(content));

            return new ScriptedRunbook { Script = content, RunbookType = _runbookType };
        }

        /// <summary>
        /// Runbooks that are not scripted serialize to an empty string.
        /// </summary>
        public override string Serialize(IRunbook runbook)
        {
            Ensure.Any.IsNotNull(runbook, nameof(runbook));

            return (runbook as IScriptedRunbook)?.Script ?? string.Empty;
        }
    }
}
