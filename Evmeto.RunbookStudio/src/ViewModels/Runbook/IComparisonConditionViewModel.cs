/*
 * A comparison between a left and a right data source operand. The operator is nullable, so it can
 * be unset.
 */
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Validators;


namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public interface IComparisonConditionViewModel : IConditionViewModel, ISupportsValidation
    {
        IDataSourceViewModel LeftOperand { get;}
        ConditionOperator? ConditionOperator { get; }
        IDataSourceViewModel RightOperand { get; }
    }
}
