/*
 * User setting holding the path of the database.
 */
namespace Evmeto.RunbookStudio.Interfaces
{
    public interface IDatabaseUserOptions
    {
        string DatabasePath { get; set; }
    }
}
