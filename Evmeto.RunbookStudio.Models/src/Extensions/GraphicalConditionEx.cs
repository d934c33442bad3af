using System.Linq;
using EnsureThat;

namespace Evmeto.RunbookStudio.Models.Extensions
{
    /// <summary>
    /// Extensions for <see cref="IGraphicalCondition"/>.
    /// </summary>
    public static class GraphicalConditionEx
    {
        private static readonly CopyVisitor Copier = new CopyVisitor();

        /// <summary>
        /// Returns a copy of the condition; groups are copied with all their conditions and
        /// comparisons with copies of their operands.
        /// </summary>
        public static IGraphicalCondition DeepCopy(this IGraphicalCondition condition)
        {
            return Ensure.Any.IsNotNull(condition, nameof(condition)).Accept(Copier);
        }

        /// <summary>
        /// Returns the condition itself when it is a group, otherwise an And group holding it; a null
        /// condition gives an empty And group.
        /// </summary>
        public static GraphicalConditionGroup MakeGroup(this IGraphicalCondition condition)
        {
            switch (condition)
            {
                case null:
                    return new GraphicalConditionGroup(LogicalOperator.And);
                case GraphicalConditionGroup group:
                    return group;
                default:
                    return new GraphicalConditionGroup(LogicalOperator.And, new[] { condition });
            }
        }

        private sealed class CopyVisitor : IGraphicalConditionVisitor<IGraphicalCondition>
        {
            public IGraphicalCondition Visit(GraphicalComparisonCondition condition)
            {
                return new GraphicalComparisonCondition(condition.LeftOperand.Copy(), condition.Operator, condition.RightOperand.Copy());
            }

            public IGraphicalCondition Visit(GraphicalConditionGroup condition)
            {
                return new GraphicalConditionGroup(condition.LogicalOperator, condition.Conditions.Select(x => x.Accept(this)));
            }
        }
    }
}
