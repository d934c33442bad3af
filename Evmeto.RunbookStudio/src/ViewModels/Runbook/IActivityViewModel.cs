/*
 * One activity on the runbook diagram. It has its Activity model, name, position, size, root flag,
 * and checkpoint and exception flags. Parents and Children let callers move through the graph of
 * activity view models. Other methods return incoming and outgoing links, ancestors, siblings and
 * outputs, move the activity absolutely or relatively, and add it to favourites.
 */
using Evmeto.RunbookStudio.Models;

using System.Collections.Generic;
using System.Windows;
using Evmeto.RunbookStudio.Interfaces;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public interface IActivityViewModel : IRunbookElementViewModel, IHasTaskScreen
    {
        IEnumerable<IActivityViewModel> Children { get; }
        bool ExceptionsToErrors { get; set; }
        bool IsCheckpoint { get; set; }
        bool IsRoot { get; }
        Activity Model { get; }
        string Name { get; }
        IEnumerable<IActivityViewModel> Parents { get; }
        Point Position { get; set; }
        Size Size { get; }

        void AddToFavorites();

        LinkType GetDefaultLinkType();

        IEnumerable<IActivityLinkViewModel> GetIncomingLinks();

        /// <summary>
        /// connectionPoint defaults to null, so the call is valid without it.
        /// IGraphicalRunbookViewModel.GetOutgoingLinks takes the same optional argument.
        /// </summary>
        IEnumerable<IActivityLinkViewModel> GetOutoingLinks(string connectionPoint = null);

        /// <summary>
        /// Takes only the ancestor, with this activity as the other end. IGraphicalRunbookViewModel
        /// offers the two-argument form.
        /// </summary>
        bool HasPipelineFrom(IActivityViewModel ancestor);

        IEnumerable<IActivityViewModel> GetAncestors();

        IEnumerable<SmartOutput> ListOutputs();

        /// <summary>
        /// MoveTo takes absolute coordinates and Offset takes relative deltas, both as doubles,
        /// beside the settable Position.
        /// </summary>
        void MoveTo(double x, double y);

        void Offset(double offsetX, double offsetY);

        IEnumerable<IActivityViewModel> GetSiblings();
    }
}
