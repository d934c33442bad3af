/*
 * Declares an empty abstract base that fixes ReactiveUserControl's view model type to
 * AdvancedGitAuthenticationViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using System.Reactive.Disposables;
using Evmeto.RunbookStudio.ViewModels.VersionControl;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    public abstract class AdvancedGitAuthenticationViewBase : ReactiveUserControl<AdvancedGitAuthenticationViewModel>
    {

    }
}
