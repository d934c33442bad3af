using System.Collections.Generic;
using Evmeto.RunbookStudio.ViewModels.Automation;
using Evmeto.RunbookStudio.Validators;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    /// <summary>
    /// Supplies the parameters for running a runbook job and carries their validation result.
    /// </summary>
    public interface IRunbookJobViewModel : IHasValidationResult
    {
        /// <summary>
        /// Gets the parameters for runbook.
        /// </summary>
        IEnumerable<IRunbookJobParameterViewModel> Parameters { get; }

        /// <summary>
        /// Change the value of the parameter with the specified ID
        /// </summary>
        void SetValue(string id, object value);
    }
}
