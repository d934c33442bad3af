/*
 * Builds the view model for a graphical condition placed inside a condition group, and a separate
 * data source view model for each side of a comparison condition.
 */
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using Evmeto.RunbookStudio.VersionControl;

namespace Evmeto.RunbookStudio.Helpers
{
    public interface IGraphicalConditionViewModelFactory
    {
        IConditionViewModel CreateConditionViewModel(IConditionGroupViewModel container,
            IGraphicalCondition condition);

        /// <summary>
        /// Both operands come from the same comparison condition, so each side is created by its
        /// own method.
        /// </summary>
        IDataSourceViewModel CreateLeftOperandViewModel(GraphicalComparisonCondition condition);
        IDataSourceViewModel CreateRightOperandViewModel(GraphicalComparisonCondition condition);
    }
}
