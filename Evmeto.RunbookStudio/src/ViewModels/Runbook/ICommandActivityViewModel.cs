/*
 * A parameterized activity with a module name. ParameterSet is a settable string, while
 * ParameterSets yields ParameterSet models.
 */
using Evmeto.RunbookStudio.Models;

using System.Collections.Generic;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public interface ICommandActivityViewModel : IParameterizedActivityViewModel
    {
        string ModuleName { get;}
        string ParameterSet { get; set; }
        IEnumerable<ParameterSet> ParameterSets { get; }
    }
}
