/*
 * Holds a path and a type name as settable strings, stored exactly as given with no checks.
 */
namespace Evmeto.RunbookStudio.Helpers
{
    public sealed class OutputPathInfo
    {
        public OutputPathInfo(string path, string typeName)
        {
            Path = path;
            TypeName = typeName;
        }

        public string Path { get; set; }
        public string TypeName { get; set; }
    }
}
