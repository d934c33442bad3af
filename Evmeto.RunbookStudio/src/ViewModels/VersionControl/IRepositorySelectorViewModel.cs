using System;
using System.Threading.Tasks;
using FluentValidation.Results;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public interface IRepositorySelectorViewModel : IDisposable
    {
        /// <summary>
        /// Validate the repository URL and local path, and perform the clone operation.
        /// </summary>
        /// <returns>
        /// - NULL if the fields failed validation
        /// - TRUE is the clone succeeds
        /// - FALSE if the clone fails
        /// </returns>
        Task<bool?> Clone();

        /// <summary>
        /// The current validation result.
        /// </summary>
        ValidationResult ValidationResult { get; }

        /// <summary>
        /// Reset the form to its starting value
        /// </summary>
        void Reset();
    }
}
