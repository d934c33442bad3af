using System.ComponentModel;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// The comparison of a graphical condition. None is 0, an operator not chosen yet, and no
    /// operand type supports it.
    /// </summary>
    public enum ConditionOperator
    {
        [Description("None")]
        None,

        [Description("Equal to")]
        EqualTo,

        [Description("Not equal to")]
        NotEqualTo,

        [Description("Greater than")]
        GreaterThan,

        [Description("Greater than or equal to")]
        GreaterThanOrEqual,

        [Description("Less than")]
        LessThan,

        [Description("Less than or equal to")]
        LessThanOrEqual,

        [Description("Like")]
        Like,

        [Description("Not like")]
        NotLike,

        [Description("Matches")]
        Match,

        [Description("Does not match")]
        NotMatch
    }
}
