/*
 * A favourite activity as a resource node with a module name, an AddToRunbook command and a
 * command to remove it from favourites.
 */
using System.Windows.Input;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public interface IFavoriteActivityViewModel : IResourceViewModel, IRunbookActivityFactory
    {
        string ModuleName { get; }
        ICommand RemoveFromFavorites { get;}
    }
}
