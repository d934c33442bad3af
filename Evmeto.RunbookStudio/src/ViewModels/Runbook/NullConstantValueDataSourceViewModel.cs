/*
 * Wraps a fresh NullConstantValueDataSource; with no overrides, validation yields an empty result
 * and the description is the source's ToString.
 */
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public class NullConstantValueDataSourceViewModel : DataSourceViewModelBase<NullConstantValueDataSource>
    {
        public NullConstantValueDataSourceViewModel(IMessageService messageService) 
            : base(new NullConstantValueDataSource(), messageService)
        {
        }
    }
}
