using System;
using System.Collections.Generic;
using Evmeto.RunbookStudio.ViewModels.Automation;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    /// <summary>
    /// Dialog for collecting parameters to be used to test a runbook.
    /// </summary>
    public interface ITestJobParametersViewModel : IDialogViewModel, IDisposable
    {
        /// <summary>
        /// Parameters shown in the dialog for the user to fill in.
        /// </summary>
        IEnumerable<IRunbookJobParameterViewModel> Parameters { get; }

        /// <summary>
        /// Names and values of the parameters for the test job
        /// </summary>
        IDictionary<string, string> ParameterValues { get; }
    }
}
