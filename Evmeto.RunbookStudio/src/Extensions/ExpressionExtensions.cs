/*
 * Builds a dotted path from nested member accesses. For the body of x => x.Order.Name, the loop
 * prepends Name, then Order, and stops at the parameter x, giving "Order.Name".
 */
using System;
using System.Linq.Expressions;
using System.Text;

namespace Evmeto.RunbookStudio.Extensions
{
    internal static class ExpressionExtensions
    {
        public static string GetPropertyPath(this Expression expression)
        {
            StringBuilder builder = new StringBuilder();
            while (expression is MemberExpression memberExpression)
            {
                if (builder.Length > 0)
                {
                    builder.Insert(0, '.');
                }

                builder.Insert(0, memberExpression.Member.Name);
                // A static member has no instance expression, so reaching one throws.
                expression = memberExpression.Expression ?? throw new ArgumentException("Unable to obtain parent expression of " + memberExpression.Member.Name, nameof(expression));
            }

            return builder.ToString();
        }
    }
}
