using System;
using System.Linq;
using EnsureThat;
using JetBrains.Annotations;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Extensions;

namespace Evmeto.RunbookStudio.Helpers
{
    /// <summary>
    /// Contains methods which allow the Datasources in a Conditional Expression definition to be modified.
    /// </summary>
    internal static class ConditionalExpressionHelper
    {
        /// <summary>
        /// Updates a given ConditionalExpression to use a new name for the specified Activity.
        /// </summary>
        /// <param name="condition">The Condition to operate on.</param>
        /// <param name="oldName">The old activity name.</param>
        /// <param name="newName">The new activity name.</param>
        [NotNull]
        public static ConditionalExpression UpdateActivityOutputDataSource([NotNull] ConditionalExpression condition, [CanBeNull] string oldName, [CanBeNull] string newName)
        {
            // The condition is never modified in place; when a name changes the result is a new
            // instance, otherwise the same instance comes back.
            Ensure.Any.IsNotNull(condition, nameof(condition));

            var visitor = new ActivityNameUpdater(oldName, newName);
            // A null old name matches activity outputs whose name is null or empty, since both
            // sides are compared as empty strings.
            return UpdateDataSources(condition, visitor);
        }

        /// <summary>
        /// Updates a given ConditionalExpression to use a new name for the specified Runbook Parameter.
        /// </summary>
        /// <param name="condition">The Condition to operate on.</param>
        /// <param name="oldName">The old parameter name.</param>
        /// <param name="newName">The new parameter name.</param>
        [NotNull]
        public static ConditionalExpression UpdateRunbookParameterDataSource([NotNull] ConditionalExpression condition, [NotNull] string oldName, [NotNull] string newName)
        {
            Ensure.Any.IsNotNull(condition, nameof(condition));

            var visitor = new RunbookInputUpdater(oldName, newName);
            return UpdateDataSources(condition, visitor);
        }

        /// <summary>
        /// Returns the original instance when there is no graphical form or no data source matched,
        /// so callers can compare by reference to detect a change.
        /// </summary>
        private static ConditionalExpression UpdateDataSources([NotNull] ConditionalExpression condition, [NotNull] IGraphicalConditionVisitor<bool> visitor)
        {
            if (condition.GraphicalCondition == null)
            {
                return condition;
            }

            // The visitor rewrites names in place, so it works on a copy to leave the caller's
            // condition untouched if nothing else changes.
            var graphicalCondition = condition.GraphicalCondition.DeepCopy();

            var changed = graphicalCondition.Accept(visitor);
            if (changed == false)
            {
                return condition;
            }

            // The PowerShell text is regenerated from the edited graph so the expression and the
            // graphical form stay in step.
            var expression = PowerShellConditionGenerator.Generate(graphicalCondition);

            // Only IsEnabled is carried over; any other state on the original condition is not
            // copied to the result.
            return new ConditionalExpression
            {
                IsEnabled          = condition.IsEnabled,
                Expression         = expression,
                GraphicalCondition = graphicalCondition
            };
        }

        private class ActivityNameUpdater : IGraphicalConditionVisitor<bool>
        {
            private readonly string _oldName;
            private readonly string _newName;

            public ActivityNameUpdater([CanBeNull] string oldName, [CanBeNull] string newName)
            {
                _oldName = oldName ?? string.Empty;
                _newName = newName ?? string.Empty;
            }

            public bool Visit([NotNull] GraphicalComparisonCondition condition)
            {
                var leftChanged = UpdateDataSource(condition.LeftOperand);
                var rightChanged = UpdateDataSource(condition.RightOperand);

                // The non-short-circuit | makes both operands get renamed even when the left one
                // already matched.
                return leftChanged | rightChanged;
            }

            private bool UpdateDataSource(IDataSource dataSource)
            {
                if ( !(dataSource is ActivityOutputDataSource outputDataSource) )
                {
                    return false;
                }

                // Null names are treated as empty and compared ordinally, so matching is
                // case-sensitive.
                var name = outputDataSource.ActivityName ?? string.Empty;
                if ( !name.Equals(_oldName, StringComparison.Ordinal) )
                {
                    return false;
                }

                outputDataSource.ActivityName = _newName;
                return true;
            }

            public bool Visit([NotNull] GraphicalConditionGroup condition)
            {
                // Every child is visited, as the comparison's leftChanged | rightChanged does for its
                // two sides, so each match in the group is renamed.
                return condition.Conditions.Aggregate(false, (changed, x) => x.Accept(this) | changed);
            }
        }

        private class RunbookInputUpdater : IGraphicalConditionVisitor<bool>
        {
            private readonly string _oldName;
            private readonly string _newName;
            public RunbookInputUpdater([NotNull] string oldName, [NotNull] string newName)
            {
                // Unlike the activity updater, null names are rejected here rather than mapped to
                // empty.
                _oldName = Ensure.String.IsNotNull(oldName, nameof(oldName));
                _newName = Ensure.String.IsNotNull(newName, nameof(newName));
            }

            public bool Visit([NotNull] GraphicalComparisonCondition condition)
            {
                var leftChanged = UpdateDataSource(condition.LeftOperand);
                var rightChanged = UpdateDataSource(condition.RightOperand);

                // Both sides are always evaluated so a parameter used on each side of a comparison
                // is renamed in both places.
                return leftChanged | rightChanged;
            }

            private bool UpdateDataSource(IDataSource dataSource)
            {
                if ( !(dataSource is RunbookParameterDataSource inputDataSource) )
                {
                    return false;
                }

                var name = inputDataSource.ParameterName ?? string.Empty;
                if ( !name.Equals(_oldName, StringComparison.Ordinal) )
                {
                    return false;
                }

                inputDataSource.ParameterName = _newName;
                return true;
            }

            public bool Visit([NotNull] GraphicalConditionGroup condition)
            {
                // Every child is visited, as the comparison's leftChanged | rightChanged does for its
                // two sides, so each match in the group is renamed.
                return condition.Conditions.Aggregate(false, (changed, x) => x.Accept(this) | changed);
            }
        }
    }
}
