/*
 * Dialog state for adding or editing a runbook parameter: name, type, required flag, description
 * and an untyped default value. IsDefaultValueUsed is a separate flag beside DefaultValue.
 * IsNameUnique and the RunbookParameter are get-only.
 */
using System;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public interface IAddOrUpdateRunbookParameterViewModel : IDialogViewModel, IDisposable
    {
        RunbookParameter RunbookParameter { get; }
        bool IsNameUnique { get; }
        string ParameterName { get; set; }
        bool IsRequired { get; set; }
        object DefaultValue { get; set; }
        string Description { get; set; }
        bool IsDefaultValueUsed { get; set; }
        Type ParameterType { get; set; }
    }
}
