/*
 * Wraps a DotNetZip ZipFile so callers can read and write archive entries as strings through the
 * reader and writer interfaces. Text is written as UTF-8 without a byte order mark and read back
 * as UTF-8, so content round-trips without a leading marker character. ZipException from
 * extraction, and overflow or bad-state errors from Save, are rethrown as
 * RunbookStudioServiceException with the original kept as the inner exception. The adapter owns
 * the ZipFile and disposes it in Dispose.
 */
using Ionic.Zip;
using Evmeto.RunbookStudio.Common.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using EnsureThat;

namespace Evmeto.RunbookStudio.Services.Core
{
    /// <summary>
    /// Adapts Ionic.Zip.ZipFile to IZipWriter and IZipReader interfaces
    /// </summary>
    public sealed class ZipAdapter : IZipWriter, IDisposable, IZipReader
    {
        private readonly ZipFile _zipFile;

        public ZipAdapter(ZipFile zipFile)
        {
            // Null archives are rejected here, so later members use the field without checks.
            _zipFile = EnsureArg.IsNotNull(zipFile, nameof(zipFile));
        }

        public IEnumerable<string> GetEntries()
        {
            return _zipFile.EntryFileNames;
        }

        public IEnumerable<string> GetEntries(System.Func<string, bool> predicate)
        {
            // Where is deferred, so the predicate runs only when the result is enumerated.
            return _zipFile.EntryFileNames.Where(predicate);
        }

        public void AddContent(string entryName, string content)
        {
            _zipFile.AddEntry(entryName, content, new UTF8Encoding(false));
        }

        public string ExtractWithPassword(string entryName, SecureString password)
        {
            try
            {
                using (var memoryStream = new MemoryStream())
                {
                    var entry = _zipFile[entryName];

                    // A missing entry yields an empty string instead of an exception, so callers
                    // cannot tell it apart from an empty entry.
                    if (entry == null)
                    {
                        return string.Empty;
                    }

                    entry.ExtractWithPassword(memoryStream, password.ConvertToUnsecureString());
                    // The whole entry is buffered in memory before decoding.
                    return Encoding.UTF8.GetString(memoryStream.ToArray());
                }
            }
            catch (ZipException ex)
            {
                throw new RunbookStudioServiceException(ex.Message, ex);
            }
        }

        public string Extract(string entryName)
        {
            try
            {
                using (var memoryStream = new MemoryStream())
                {
                    _zipFile[entryName].Extract(memoryStream);
                    return Encoding.UTF8.GetString(memoryStream.ToArray());
                }
            }
            catch (ZipException ex)
            {
                throw new RunbookStudioServiceException(ex.Message, ex);
            }
        }

        public void Save()
        {
            try
            {
                _zipFile.Save();
            }
            catch (OverflowException ex)
            {
                throw new RunbookStudioServiceException(ex.Message, ex);
            }
            catch (BadStateException ex)
            {
                throw new RunbookStudioServiceException(ex.Message, ex);
            }
        }

        public void Dispose()
        {
            _zipFile.Dispose();
        }
    }
}
