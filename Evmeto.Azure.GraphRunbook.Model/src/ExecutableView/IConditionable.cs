/*
 * Condition expression text carried by links and other conditionable elements.
 */
namespace Evmeto.Azure.GraphRunbook.Model.ExecutableView
{
    public interface IConditionable
    {
        string EffectiveCondition { get; }
    }
}
