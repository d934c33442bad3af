/*
 * Three import choices with the same names as DuplicateHandling's, except Ignore replaces Skip and
 * none has a Description label.
 */
namespace Evmeto.RunbookStudio.Services
{
    public enum ImportOption
    {
        Ignore,
        Overwrite,
        NewName
    }
}
