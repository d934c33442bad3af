/*
 * Base contract that graphical and scripted runbooks share; Id is read-only, while every other
 * member is settable.
 */
namespace Evmeto.RunbookStudio.Models
{
    public interface IRunbook
    {
        string Description { get; set; }
        string Id { get; }
        LogActivityTrace LogActivityTrace { get; set; }
        bool LogProgress { get; set; }
        bool LogVerbose { get; set; }
        string Name { get; set; }
        RunbookType RunbookType { get; set; }
    }
}
