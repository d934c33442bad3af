/*
 * Azure settings: refresh interval, chosen automation account and tenant, plus read-only sign-in
 * and management endpoints.
 */
namespace Evmeto.RunbookStudio.Interfaces
{
    using System;

    public interface IAzureUserOptions
    {
        TimeSpan AzureRefreshInterval { get; set; }
        /// <summary>
        /// Nullable, so no automation account may be selected.
        /// </summary>
        Guid? ActiveAutomationAccount { get; set; }
        string ActiveTenant { get; set; }

        Guid DefaultApplicationId { get; }
        Uri DefaultRedirectUri { get; }
        Uri ActiveDirectoryAuthority { get; }
        Uri AutomationManagementUri { get; }
    }
}
