/*
 * Adds a host domain and a personal access token to the Git authentication contract.
 */
using System;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public interface IGitHubEnterpriseProfileViewModel : IGitAuthenticationViewModel, IDisposable
    {
        string HostDomain { get; set; }
        string PersonalAccessToken { get; set; }
    }
}
