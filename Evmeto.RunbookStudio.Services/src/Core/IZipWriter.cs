/*
 * Contract for writing named text entries into a zip archive, with an explicit Save and disposal.
 */
using System;

namespace Evmeto.RunbookStudio.Services.Core
{
    public interface IZipWriter : IDisposable
    {
        void AddContent(string entryName, string content);

        void Save();
    }
}
