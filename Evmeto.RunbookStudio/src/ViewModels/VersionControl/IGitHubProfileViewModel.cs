/*
 * Adds only a personal access token to the Git authentication contract.
 */
using System;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public interface IGitHubProfileViewModel : IGitAuthenticationViewModel, IDisposable
    {
        string PersonalAccessToken { get; set; }
    }
}
