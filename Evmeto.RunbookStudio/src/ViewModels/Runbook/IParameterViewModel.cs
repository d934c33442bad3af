/*
 * One activity parameter in the designer. It has a description, display name, hint, id, CLR type
 * and type name, and required, configured and expanded flags. DataSources enumerates
 * DataSourceType values beside the settable DataSourceType. Designer gives the
 * IDataSourceViewModel editing the value, and Clear is the one method. The interface raises
 * ReactiveUI notifications and is disposable.
 */
using Evmeto.RunbookStudio.Helpers;
using ReactiveUI;
using System;
using System.Collections.Generic;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    #region Interfaces

    public interface IParameterViewModel : IReactiveObject, IDisposable
    {
        IEnumerable<Evmeto.RunbookStudio.Helpers.DataSourceType> DataSources { get; }
        DataSourceType DataSourceType { get; set; }
        string Description { get; }
        IDataSourceViewModel Designer { get; }
        string DisplayName { get; }
        string Hint { get; }
        string Id { get; }
        bool IsConfigured { get; }
        bool IsExpanded { get; set; }
        bool IsRequired { get; }
        System.Type ParameterType { get; }
        string TypeName { get; }

        void Clear();
    }

    #endregion
}
