/*
 * Disposable account menu state: a connection flag, a read-only tenant list with a settable active
 * tenant, and a command to manage tenants.
 */
using Evmeto.RunbookStudio.Models;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu
{
    public interface IAccountMenuViewModel : IDisposable
    {
        bool IsConnected { get; }

        ICommand ManageTenants { get; }

        Tenant ActiveTenant { get; set; }

        ReadOnlyObservableCollection<Tenant> Tenants { get; }

    }
}
