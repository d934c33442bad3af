using System;
using System.Windows.Media;
using Evmeto.RunbookStudio.Interfaces;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels
{
    /// <summary>
    /// A screen which has boolean indicators for whether it is selected (active), and whether it is visible.
    /// Used for a collection of screens.
    /// </summary>
    public interface IGroupViewModel : IHaveDisplayName, IReactiveObject, IDisposable
    {
        /// <summary>
        /// Selected means the group is the active one of its collection; visibility is set
        /// independently.
        /// </summary>
        bool IsSelected { get; set; }

        bool IsVisible { get; set; }

        ImageSource Icon { get; }
    }
}
