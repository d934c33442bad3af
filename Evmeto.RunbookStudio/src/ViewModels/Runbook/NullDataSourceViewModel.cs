/*
 * Wraps a fresh NullDataSource and relies on the base class for description, validation and
 * disposal.
 */
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public class NullDataSourceViewModel : DataSourceViewModelBase<NullDataSource>
    {
        public NullDataSourceViewModel(IMessageService messageService) : base(new NullDataSource(), messageService)
        {
        }
    }
}
