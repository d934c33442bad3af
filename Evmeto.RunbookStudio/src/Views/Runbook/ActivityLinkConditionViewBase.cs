/*
 * Non-generic base class that fixes ReactiveUserControl's view model type to
 * ActivityLinkConditionViewModel and adds no members.
 */
using System.Windows;
using ReactiveUI;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using System.Reactive.Disposables;
using System.Windows.Controls;
using Evmeto.RunbookStudio.Extensions;
using Infragistics.Windows.Editors;
using System.Reactive.Linq;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    public abstract class ActivityLinkConditionViewBase : ReactiveUserControl<ActivityLinkConditionViewModel>
    {
    }
}
