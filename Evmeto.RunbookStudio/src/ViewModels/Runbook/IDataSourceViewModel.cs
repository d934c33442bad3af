/*
 * Wraps an IDataSource with a description, a validation result and disposal.
 */
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Validators;
using System;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public interface IDataSourceViewModel : IHasValidationResult, IDisposable
    {
        IDataSource DataSource { get; }
        string Description { get; }
    }
}
