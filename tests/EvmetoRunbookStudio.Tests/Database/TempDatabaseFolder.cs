using System;
using System.IO;
using Evmeto.RunbookStudio.Database.Core;

namespace EvmetoRunbookStudio.Tests.Database
{
    /// <summary>
    /// A temporary database folder, deleted on dispose; Open starts a database on it the way the
    /// program does at each start.
    /// </summary>
    internal sealed class TempDatabaseFolder : IDisposable
    {
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "rsdb-" + Guid.NewGuid().ToString("N"));

        public ObjectDatabase Open(int maxObjectTypes = 100)
        {
            ObjectDatabase.SetLicenseKey("test-licence");
            ObjectDatabase.IsEncrypted = true;
            return new ObjectDatabase(Path, 1048576000, maxObjectTypes);
        }

        public void Dispose()
        {
            if (Directory.Exists(Path))
            {
                Directory.Delete(Path, true);
            }
        }
    }
}
