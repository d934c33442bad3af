using System;
using System.IO;

namespace EvmetoRunbookStudio.Tests
{
    /// <summary>
    /// A folder under the temp path with a name of its own, deleted with everything in it on dispose.
    /// </summary>
    internal class TempFolder : IDisposable
    {
        public TempFolder(string prefix)
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        public string Path { get; }

        public string Write(string name, string text)
        {
            var file = System.IO.Path.Combine(Path, name);
            File.WriteAllText(file, text);
            return file;
        }

        public virtual void Dispose()
        {
            if (Directory.Exists(Path))
            {
                // Git writes its objects read-only; those would stop the delete.
                foreach (var file in Directory.GetFiles(Path, "*", SearchOption.AllDirectories))
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                }

                Directory.Delete(Path, true);
            }
        }
    }
}
