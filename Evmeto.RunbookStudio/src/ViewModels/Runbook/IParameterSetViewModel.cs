/*
 * Wraps a ParameterSet model with a display name and a syntax string.
 */
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public interface IParameterSetViewModel
    {
        string DisplayName { get; }
        string Syntax { get; }
        ParameterSet Model { get; }
    }
}
