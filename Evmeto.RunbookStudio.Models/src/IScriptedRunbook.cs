/*
 * Extends IRunbook with a single settable Script string.
 */
namespace Evmeto.RunbookStudio.Models
{
    public interface IScriptedRunbook : IRunbook
    {
        string Script { get; set; }
    }
}
