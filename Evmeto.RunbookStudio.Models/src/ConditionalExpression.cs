/*
 * Condition on a link, written either as expression text or as a graphical condition, plus an
 * enabled flag.
 */
using EnsureThat;
using Evmeto.RunbookStudio.Models.Extensions;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Models
{
    public sealed class ConditionalExpression
    {
        public ConditionalExpression(string expression, bool isEnabled)
        {
            // This constructor leaves GraphicalCondition null.
            Expression = Ensure.Any.IsNotNull(expression, nameof(expression));
            IsEnabled = isEnabled;
        }

        public ConditionalExpression(IGraphicalCondition condition, bool isEnabled)
        {
            // This constructor leaves Expression null, not empty.
            GraphicalCondition = Ensure.Any.IsNotNull(condition, nameof(condition));
            IsEnabled = isEnabled;
        }

        public ConditionalExpression(ConditionalExpression other)
        {
            EnsureArg.IsNotNull(other, nameof(other));

            Expression = other.Expression;
            IsEnabled = other.IsEnabled;
            // The null-conditional keeps a text-only condition text-only in the copy.
            GraphicalCondition = other.GraphicalCondition?.DeepCopy();
        }

        [JsonConstructor]
        public ConditionalExpression()
        {
            // ActivityLink.Condition creates this state: empty text and disabled.
            Expression = string.Empty;
            IsEnabled = false;
        }

        public string Expression { get; set; }
        public IGraphicalCondition GraphicalCondition { get; set; }
        public bool IsEnabled { get; set; }
    }
}
