/*
 * Abstract base that fixes ReactiveUserControl's type argument to GitBranchViewModel. It adds no
 * members, and its protected constructor does nothing.
 */
using System.Windows;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;

using Evmeto.RunbookStudio.Converters;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using Evmeto.RunbookStudio.VersionControl;

using Infragistics.Controls.Menus;
using Infragistics.DragDrop;
using Evmeto.RunbookStudio.Common;
using Evmeto.RunbookStudio.Common.Extensions;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    public abstract class GitBranchViewBase : ReactiveUserControl<GitBranchViewModel>
    {
        protected GitBranchViewBase()
        {

        }
    }
}
