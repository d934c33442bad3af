using System;
using System.Security;
using System.Text;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Exceptions;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Services.Core
{
    /// <summary>
    /// Serializes and deserializes Smart Connection.
    /// </summary>
    public class SmartConnectionSerializer
    {
        /// <summary>
        /// Dates are written and read as UTC so an export reads back the same regardless of the
        /// local time zone.
        /// </summary>
        private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
             DateTimeZoneHandling = DateTimeZoneHandling.Utc
        };
        /// <summary>
        /// Name of the single entry in the archive; Import and Export must use the same value.
        /// </summary>
        private const string EntryName = @"RunbookStudio-SmartConnections";

        private readonly IFileService _fileService;

        /// <summary>
        /// Initializes a new instance of the <see cref="SmartConnectionSerializer"/> class with the specified file service.
        /// </summary>
        /// <param name="fileService">The object implementing the <see cref="IFileService"/> interface that will perform file
        /// manipulation and IO on the specified file.</param>
        public SmartConnectionSerializer(IFileService fileService)
        {
            _fileService = Ensure.Any.IsNotNull(fileService, nameof(fileService));
        }

        /// <summary>
        /// Deserialize <see cref="SmartConnection"/>s from a previously serialized archived file.
        /// </summary>
        /// <param name="filePath">Path to the file containing the archive of serialized <see cref="SmartConnection"/>s</param>
        /// <param name="password">The password used to protected the archive. Set this to null if the archive is unprotected.</param>
        /// <returns>Collection of <see cref="SmartConnection"/>s deserialized from the file.</returns>
        /// <exception cref="RunbookStudioSerializationException">The archive cannot be read or deserialized.</exception>
        public SmartConnectionExport Import(string filePath, SecureString password)
        {
            try
            {
                // The entry holds UTF-8 bytes of Base64 text that wraps the JSON, so the steps
                // below undo Export in reverse order.
                var archiveContents = _fileService.ExtractArchiveWithPassword(filePath, EntryName, password);
                var serializedContent = Encoding.UTF8.GetString(archiveContents);
                var json = serializedContent.FromBase64String();
                return JsonConvert.DeserializeObject<SmartConnectionExport>(json, SerializerSettings);
            }
            catch (Exception ex)
            {
                // Every failure, including a wrong password or a missing file, is rethrown as a
                // serialization exception carrying the original as inner.
                throw new RunbookStudioSerializationException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Serialize the <see cref="SmartConnection"/>s to the specified file path.
        /// </summary>
        /// <param name="filePath">The path of the file to which the <see cref="SmartConnection"/>s will be serialized.</param>
        /// <param name="password">The password to protect the archive with. If set to null, the archive will not be 
        /// protected.</param>
        /// <param name="container">The Smart Connection export to serialize.</param>
        /// <exception cref="RunbookStudioSerializationException">The objects cannot be serialized.</exception>
        public void Export(string filePath, SecureString password, SmartConnectionExport container)
        {
            try
            {
                // Serialize to JSON, Base64-encode the text, then take its UTF-8 bytes; Import
                // reverses this order.
                var serializedContent = JsonConvert.SerializeObject(container, SerializerSettings);
                var serializedText = serializedContent.ToBase64String();
                var arrayToSave = Encoding.UTF8.GetBytes(serializedText);

                _fileService.CreateSecureZipFile(arrayToSave, EntryName, filePath, password);
                
            }
            catch (JsonException ex)
            {
                throw new RunbookStudioSerializationException(ex.Message, ex);
            }
        }
    }
}
