/*
 * Is itself an IConditionViewModel, whose Group points to an IConditionGroupViewModel, so groups
 * can sit inside groups. RemoveCondition takes the IGraphicalCondition model rather than a view
 * model.
 */
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Validators;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public interface IConditionGroupViewModel : IConditionViewModel, ISupportsValidation
    {
        void RemoveCondition(IGraphicalCondition condition);
        int Depth { get; }
    }
}
