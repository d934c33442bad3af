/*
 * Three states for a clipboard-style operation: cut, copy or none.
 */
namespace Evmeto.RunbookStudio.VersionControl
{
    public enum CutCopyMode
    {
        None,
        Cut,
        Copy,
    }
}
