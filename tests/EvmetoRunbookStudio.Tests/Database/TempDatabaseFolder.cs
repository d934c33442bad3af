using Evmeto.RunbookStudio.Database.Core;

namespace EvmetoRunbookStudio.Tests.Database
{
    /// <summary>
    /// A temporary database folder, deleted on dispose; Open starts a database on it the way the
    /// program does at each start.
    /// </summary>
    internal sealed class TempDatabaseFolder : TempFolder
    {
        public TempDatabaseFolder()
            : base("rsdb-")
        {
        }

        public ObjectDatabase Open(int maxObjectTypes = 100)
        {
            ObjectDatabase.SetLicenseKey("test-licence");
            ObjectDatabase.IsEncrypted = true;
            return new ObjectDatabase(Path, 1048576000, maxObjectTypes);
        }
    }
}
