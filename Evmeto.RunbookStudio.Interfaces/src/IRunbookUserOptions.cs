/*
 * User settings for runbook stroke colours of activities and links, kept as strings.
 */
namespace Evmeto.RunbookStudio.Interfaces
{
    public interface IRunbookUserOptions
    {
        string ActivityStrokeColor { get; set; }
        string LinkStrokeColor { get; set; }
    }
}
