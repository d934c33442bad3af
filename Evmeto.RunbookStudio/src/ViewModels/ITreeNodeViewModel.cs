/*
 * Tree node contract: a named node with children, expand and select flags, reactive change
 * notification and disposal.
 */
using ReactiveUI;
using System;
using System.Collections.Generic;

namespace Evmeto.RunbookStudio.ViewModels
{
    public interface ITreeNodeViewModel : IReactiveObject, IDisposable
    {
        IEnumerable<ITreeNodeViewModel> Children { get; }

        bool IsExpanded { get; set; }

        bool IsSelected { get; set; }

        string Name { get; }
    }
}
