/*
 * Loop settings for an activity: an enable flag, a TimeSpan delay and a ConditionalExpression exit
 * condition, all settable.
 */
using Evmeto.RunbookStudio.Models;
using System;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public interface ILoopableActivityViewModel : IActivityViewModel
    {
        ConditionalExpression ExitCondition { get; set; }
        bool IsLoopEnabled { get; set; }
        TimeSpan LoopDelay { get; set; }
    }
}
