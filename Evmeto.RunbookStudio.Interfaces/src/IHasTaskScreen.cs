/*
 * Exposes the index of the selected group on a task screen.
 */
namespace Evmeto.RunbookStudio.Interfaces
{
    public interface IHasTaskScreen
    {
        int SelectedGroupIndex { get; set; }
    }
}
