/*
 * Factory contract that lists the available data source types and turns a data source model into
 * its matching view model.
 */
using System.Collections.Generic;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using Evmeto.RunbookStudio.VersionControl;

namespace Evmeto.RunbookStudio.Helpers
{
    public interface IDataSourceViewModelFactory
    {
        IEnumerable<DataSourceType> GetDataSources();
        IDataSourceViewModel CreateDataSourceViewModel(IDataSource dataSource);
    }
}
