/*
 * Turns serialized text into either a graphical or a scripted runbook model; the caller chooses
 * which one by picking the method.
 */
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Serialization
{
    public interface IRunbookDefinitionDeserializer
    {
        IGraphicalRunbook DeserializeGraphicalRunbook(string content);

        IScriptedRunbook DeserializeScriptedRunbook(string content);
    }
}
