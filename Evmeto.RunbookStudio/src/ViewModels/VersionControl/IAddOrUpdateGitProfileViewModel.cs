using System;
using Evmeto.RunbookStudio.Models.Team;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    /// <summary>
    /// Dialog that adds or edits a Git profile; ProfileName is the display label, while Name and
    /// Email are what Git records as the author.
    /// </summary>
    public interface IAddOrUpdateGitProfileViewModel : IDialogViewModel, IDisposable
    {
        /// <summary>
        /// Gets the new profile to use.
        /// </summary>
        GitProfile Profile { get; }

        /// <summary>
        /// Gets or sets the name of the profile.
        /// </summary>
        string ProfileName { get; set; }

        /// <summary>
        /// Name used by Git.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Email address used by Git.
        /// </summary>
        string Email { get; set; }
    }
}
