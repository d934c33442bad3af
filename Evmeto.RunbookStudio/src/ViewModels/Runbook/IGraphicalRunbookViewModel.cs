/*
 * Editor contract for a graphical runbook. It is both a runbook view model and a document.
 * Activities and links are read-only observable collections, and all diagram elements sit in a
 * DynamicData cache keyed by string. Parameters and outputs have caches of their own. Query
 * methods return roots, leaves, parents, children, ancestors, descendants, siblings and links for
 * an activity. The AddOrUpdate and Remove families change links, parameters and outputs, and
 * further methods handle selection, context menus and data-source renames.
 */
using Evmeto.RunbookStudio.Models;
using System;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Infragistics.Controls.Menus;
using DynamicData;
using Evmeto.RunbookStudio.Interfaces;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public interface IGraphicalRunbookViewModel : IRunbookViewModel, IDocumentViewModel, IHasTaskScreen
    {
        IRunbookElementViewModel ActiveElement { get; }
        ReadOnlyObservableCollection<IActivityViewModel> Activities { get; }
        /// <summary>
        /// Keys are strings, matching the string ids taken by GetActivity and GetLink.
        /// </summary>
        IObservableCache<IRunbookElementViewModel, string> Elements { get; }
        bool IsEnableAllowed { get; }
        bool IsPasteAllowed { get; }
        ReadOnlyObservableCollection<IActivityLinkViewModel> Links { get; }
        IObservableCache<RunbookOutput, string> OutputTypes { get; }
        IObservableCache<RunbookParameter, string> Parameters { get; }
        IGraphicalRunbook Runbook { get; }

        /// <summary>
        /// SelectedElements is an untyped object array, while SelectElements takes typed elements.
        /// </summary>
        object[] SelectedElements { get; set; }

        void AddOrUpdate(ActivityLink link);

        void AddOrUpdate(RunbookParameter parameter);

        void AddOrUpdate(RunbookOutput output);

        void CheckForUnsupportedModules();

        void ClearSelection();

        /// <summary>
        /// Takes both activities plus the parent and child connection point names, matching the
        /// point properties on IActivityLinkViewModel.
        /// </summary>
        void CreateActivityLink(IActivityViewModel parentActivity, IActivityViewModel childActivity, string parentActivityPoint, string childActivityPoint);

        IActivityViewModel FindActivityByLabel(string label);

        IActivityViewModel GetActivity(string id);

        IEnumerable<IActivityViewModel> GetAncestors(IActivityViewModel activity);

        IEnumerable<IActivityViewModel> GetBottomChildren(IActivityViewModel activity);

        IEnumerable<IActivityViewModel> GetChildren(IActivityViewModel activity);

        IEnumerable<IActivityViewModel> GetDescendants(IActivityViewModel activity);

        Uri GetIconUrl(IActivityViewModel activity);

        IEnumerable<IActivityLinkViewModel> GetIncomingLinks(IActivityViewModel activity);

        IEnumerable<IActivityViewModel> GetLeafActivities();

        IActivityLinkViewModel GetLink(string id);

        IEnumerable<IActivityLinkViewModel> GetLinks(IActivityViewModel activity);

        IEnumerable<IActivityLinkViewModel> GetOutgoingLinks(IActivityViewModel activity, string connectionPoint = null);

        IEnumerable<IActivityViewModel> GetParents(IActivityViewModel activity);

        IEnumerable<IActivityViewModel> GetRootActivities();

        IEnumerable<IActivityViewModel> GetSiblings(IActivityViewModel activity);

        Size GetSize(IActivityViewModel activity);

        /// <summary>
        /// Two-argument form of IActivityViewModel.HasPipelineFrom, naming both ends.
        /// </summary>
        bool HasPipelineFrom(IActivityViewModel ancestor, IActivityViewModel descendant);

        bool IsErrorHandler(IActivityViewModel activity);

        /// <summary>
        /// Takes the Activity model, unlike the other queries, which take view models.
        /// </summary>
        bool IsRootActivity(Activity activity);

        bool IsValidLink(IActivityLinkViewModel link);

        /// <summary>
        /// IActivityViewModel and IActivityLinkViewModel both extend IRunbookElementViewModel. An
        /// argument statically typed as an activity or a link therefore binds to a void overload,
        /// so cast to IRunbookElementViewModel to reach the bool-returning one.
        /// </summary>
        void Remove(IActivityViewModel activity);

        bool Remove(IRunbookElementViewModel element);

        void Remove(IEnumerable<IRunbookElementViewModel> elements);

        void Remove(IActivityLinkViewModel link);

        void Remove(RunbookParameter parameter);

        void Remove(RunbookOutput output);

        /// <summary>
        /// params allows a call with no arguments, which passes an empty array.
        /// </summary>
        void SelectElements(params IRunbookElementViewModel[] elements);

        /// <summary>
        /// Takes the old and the new name as a pair; UpdateRunbookParameterDataSources has the same
        /// shape.
        /// </summary>
        void UpdateActivityOutputDataSources(string oldName, string newName);

        void UpdateContextMenu(XamContextMenu contextMenu);

        void UpdateRunbookParameterDataSources(string oldName, string newName);
    }
}
