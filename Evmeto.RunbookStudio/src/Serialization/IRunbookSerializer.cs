using System.Threading.Tasks;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Serialization
{
    /// <summary>
    /// Reads and writes runbooks from files, raw text and account assets, each with sync and async
    /// forms.
    /// </summary>
    public interface IRunbookSerializer
    {
        /// <summary>
        /// Draft and published loads take the same asset but read different states of it.
        /// </summary>
        Task<IRunbook> DeserializeDraftRunbookAsync(RunbookAsset runbookAsset);

        /// <summary>
        /// Deserialize a Runbook from the specified content and filePath
        /// </summary>
        IRunbook DeserializeFromBlob(string content, string filePath);

        /// <summary>
        /// Asynchronously deserialize a Runbook from the specified content and filePath
        /// </summary>
        Task<IRunbook> DeserializeFromBlobAsync(string content, string filePath);

        /// <summary>
        /// Deserialize a Runbook from the specified file path
        /// </summary>
        IRunbook DeserializeFromFile(string filePath);

        /// <summary>
        /// Asynchronously deserialize a Runbook from the specified file path
        /// </summary>
        Task<IRunbook> DeserializeFromFileAsync(string filePath);

        Task<IRunbook> DeserializePublishedRunbookAsync(RunbookAsset runbookAsset);

        /// <summary>
        /// Serialize the specified Runbook to a string
        /// </summary>
        /// <param name="runbook"></param>
        /// <param name="force">If true, serialize even if the ViewModel is not visible</param>
        string Serialize(IRunbook runbook, bool force = false);

        /// <summary>
        /// Serialize the specified Runbook to a string asynchronously
        /// </summary>
        /// <param name="runbook"></param>
        /// <param name="force">If true, serialize even if the ViewModel is not visible</param>
        Task<string> SerializeAsync(IRunbook runbook, bool force = false);

        /// <summary>
        /// Serialize the specified Runbook to a file
        /// </summary>
        /// <param name="runbook"></param>
        /// <param name="filePath"></param>
        /// <param name="force">If true, serialize even if the ViewModel is not visible</param>
        void SerializeToFile(IRunbook runbook, string filePath, bool force = false);

        /// <summary>
        /// Asynchronously serialize the specified Runbook to a file
        /// </summary>
        /// <param name="runbook"></param>
        /// <param name="filePath"></param>
        /// <param name="force">If true, serialize even if the ViewModel is not visible</param>
        Task SerializeToFileAsync(IRunbook runbook, string filePath, bool force = false);
    }
}
