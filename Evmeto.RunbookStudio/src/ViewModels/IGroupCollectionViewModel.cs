/*
 * Screen holding a read-only group collection; selection is tracked by index, and groups are added
 * through Add.
 */
using Evmeto.RunbookStudio.Interfaces;
using System.Collections.ObjectModel;

namespace Evmeto.RunbookStudio.ViewModels
{
    public interface IGroupCollectionViewModel : IRunbookStudioScreen
    {
        ReadOnlyObservableCollection<IGroupViewModel> Groups { get; }

        int SelectedGroupIndex { get; set; }

        void Add(IGroupViewModel designer);
    }
}
