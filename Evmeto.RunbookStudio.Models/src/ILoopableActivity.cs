/*
 * Lets an activity carry a conditional exit expression and a TimeSpan loop delay.
 */
using System;

namespace Evmeto.RunbookStudio.Models
{
    public interface ILoopableActivity
    {
        ConditionalExpression LoopExitCondition { get; set; }
        TimeSpan LoopDelay { get; set; }
    }
}
