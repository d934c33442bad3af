/*
 * Abstract base that fixes the license information control's view model type for ReactiveUI.
 */
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.AppMenu
{
    public abstract class AppLicenseInformationViewBase : ReactiveUserControl<AppLicenseInformationViewModel>
    {
    }
}
