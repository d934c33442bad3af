/*
 * Defines read access to a zip archive: listing entry names, optionally filtered, and extracting
 * an entry as text, optionally password-protected.
 */
using System;
using System.Collections.Generic;
using System.Security;

namespace Evmeto.RunbookStudio.Services.Core
{
    public interface IZipReader : IDisposable
    {
        string ExtractWithPassword(string entryName, SecureString password);
        string Extract(string entryName);
        IEnumerable<string> GetEntries(Func<string, bool> predicate);
        IEnumerable<string> GetEntries();
    }
}
