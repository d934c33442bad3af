/*
 * Wraps a fresh EmptyStringConstantValueDataSource with no overrides, keeping the base defaults:
 * an empty validation result and the source's ToString as description.
 */
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public class EmptyStringConstantValueDataSourceViewModel : DataSourceViewModelBase<EmptyStringConstantValueDataSource>
    {
        public EmptyStringConstantValueDataSourceViewModel(IMessageService messageService) 
            : base(new EmptyStringConstantValueDataSource(), messageService)
        {
        }
    }
}
