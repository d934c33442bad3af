/*
 * Common shape of resource tree nodes. Each node has a name, sync status, status message and
 * children of the same interface type, so trees of any depth share one contract. Expansion,
 * selection, visibility and order are settable state. Methods expand, collapse, search text with
 * options, make nodes visible and show a task screen. Nodes raise ReactiveUI property
 * notifications and are disposable.
 */
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models;
using ReactiveUI;
using System;

using System.Collections.Generic;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public interface IResourceViewModel : IReactiveObject, IDisposable
    {
        bool IsExpanded { get; set; }
        bool IsSelected { get; set; }
        bool IsVisible { get; set; }
        string Name { get; }
        string StatusMessage { get; }
        SyncStatus SyncStatus { get; }
        IEnumerable<IResourceViewModel> Children { get; }
        int Order { get; set; }

        void Collapse();

        void Expand();

        void Search(string searchText, TextSearchOptions options);

        void MakeAllVisible();

        void ShowTaskScreen();
    }
}
