using System.Threading.Tasks;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Serialization
{
    /// <summary>
    /// Base of the serializers of one runbook file format; the async forms run the sync ones on a
    /// worker thread.
    /// </summary>
    public abstract class RunbookSerializerBase
    {
        /// <summary>
        /// Deserializes a runbook from the specified content.
        /// </summary>
        public abstract IRunbook Deserialize(string content);

        /// <summary>
        /// Serializes the specified runbook to a string.
        /// </summary>
        public abstract string Serialize(IRunbook runbook);

        public Task<IRunbook> DeserializeAsync(string content)
        {
            return Task.Run(() => Deserialize(content));
        }

        public Task<string> SerializeAsync(IRunbook runbook)
        {
            return Task.Run(() => Serialize(runbook));
        }
    }
}
