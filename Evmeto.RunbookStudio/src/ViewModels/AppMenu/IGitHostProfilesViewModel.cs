/*
 * Disposable view model that exposes Git authentication view models as an enumerable Hosts list.
 */
using System;
using System.Collections.Generic;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu
{
    public interface IGitHostProfilesViewModel :IDisposable
    {
        IEnumerable<VersionControl.IGitAuthenticationViewModel> Hosts { get; }
    }
}
