/*
 * Writes a connection export into an AES-256 encrypted zip file through ZipAdapter and reads it
 * back. The tests cover listing entries, extracting with the password, asking for a missing entry,
 * and using a wrong password. Each test instance gets its own temporary path, and Dispose deletes
 * the file afterwards, so tests never share an archive.
 */
using System;
using System.IO;
using System.Linq;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Services.Core;
using Ionic.Zip;
using Newtonsoft.Json;
using Xunit;

namespace EvmetoRunbookStudio.Tests.Services
{
    /// <summary>
    /// Smart connections exported into a password-protected archive and imported again through
    /// ZipAdapter, in SmartConnectionSerializer's form: JSON, Base64 text, one entry.
    /// </summary>
    public class ZipAdapterTests : IDisposable
    {
        private const string EntryName = "RunbookStudio-SmartConnections";
        /// <summary>
        /// A new GUID in the file name keeps repeated or parallel runs from reading each other's
        /// archives.
        /// </summary>
        private readonly string _path = Path.Combine(Path.GetTempPath(), "conn-" + Guid.NewGuid().ToString("N") + ".zip");

        private void Export(SmartConnectionExport export, string password)
        {
            // Password and encryption are set on the ZipFile before it is wrapped, so the entry
            // added next is encrypted. Save runs inside the using block, so the file is written
            // before the adapter is disposed.
            using (var writer = new ZipAdapter(new ZipFile(_path) { Password = password, Encryption = EncryptionAlgorithm.WinZipAes256 }))
            {
                // The export is serialized to JSON and then to Base64 text, and the import below
                // reverses these steps.
                writer.AddContent(EntryName, JsonConvert.SerializeObject(export).ToBase64String());
                writer.Save();
            }
        }

        [Fact]
        public void ExportedConnectionsImportAgain()
        {
            var export = new SmartConnectionExport();
            export.Connections.Add(new SmartConnection { Id = Guid.NewGuid(), Name = "vcenter", ConnectionType = "VmwareConnection", Module = "Vmware" });
            export.Connections.Add(new SmartConnection { Id = Guid.NewGuid(), Name = "itsm", Description = "tickets", TenantId = Guid.NewGuid() });
            Export(export, "s3cret");

            using (var reader = new ZipAdapter(ZipFile.Read(_path)))
            {
                Assert.Equal(new[] { EntryName }, reader.GetEntries());
                // Reading undoes the writing: extract with the password as a SecureString, decode
                // the Base64, then parse the JSON.
                var imported = JsonConvert.DeserializeObject<SmartConnectionExport>(reader.ExtractWithPassword(EntryName, "s3cret".ConvertToSecureString()).FromBase64String());

                // The fields are compared as tuples because the imported connections are new
                // objects.
                Assert.Equal(export.Connections.Select(x => (x.Id, x.Name, x.ConnectionType, x.Module, x.Description, x.TenantId)),
                             imported.Connections.Select(x => (x.Id, x.Name, x.ConnectionType, x.Module, x.Description, x.TenantId)));
                // A missing entry yields an empty string rather than an exception.
                Assert.Equal(string.Empty, reader.ExtractWithPassword("missing", "s3cret".ConvertToSecureString()));
                // GetEntries with a predicate filters the entry names, and no name starts with x.
                Assert.Empty(reader.GetEntries(x => x.StartsWith("x", StringComparison.Ordinal)));
            }
        }

        [Fact]
        public void WrongPasswordIsAServiceException()
        {
            Export(new SmartConnectionExport(), "right");

            using (var reader = new ZipAdapter(ZipFile.Read(_path)))
            {
                // A wrong password surfaces as exactly RunbookStudioServiceException.
                Assert.Throws<RunbookStudioServiceException>(() => reader.ExtractWithPassword(EntryName, "wrong".ConvertToSecureString()));
            }
        }

        public void Dispose()
        {
            // The file exists only if Export ran, which is why it is checked before deleting.
            if (File.Exists(_path)) File.Delete(_path);
        }
    }
}
