/*
 * Visitor contract for graphical conditions: Accept routes a condition to the matching Visit
 * overload and returns that overload's result.
 */
namespace Evmeto.RunbookStudio.Models
{
    public interface IGraphicalCondition
    {
        T Accept<T>(IGraphicalConditionVisitor<T> visitor);
    }

    public interface IGraphicalConditionVisitor<T>
    {
        T Visit(GraphicalComparisonCondition condition);
        T Visit(GraphicalConditionGroup condition);
    }
}
