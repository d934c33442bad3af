/*
 * Base for activities that can repeat. It adds a loop exit condition and a delay between
 * iterations. The delay defaults to zero, and the condition is created empty on first read, so
 * neither is ever null when read.
 */
using System;
using EnsureThat;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Models
{
    public abstract class LoopableActivity : Activity, ILoopableActivity
    {
        private ConditionalExpression _conditionalExpression;

        protected LoopableActivity(string id = null) : base(id)
        {
            LoopDelay = TimeSpan.FromSeconds(0);
        }

        protected LoopableActivity(LoopableActivity other) : base(other)
        {
            Ensure.Any.IsNotNull(other, nameof(other));
            LoopDelay = other.LoopDelay;
            // Reading other.LoopExitCondition creates an empty condition on the source if it had
            // none, so the copy always gets its own ConditionalExpression rather than sharing the
            // source's.
            LoopExitCondition = new ConditionalExpression(other.LoopExitCondition);
        }

        public ConditionalExpression LoopExitCondition
        {
            // Created on first read; assigning null resets it, and the next read creates a fresh
            // empty condition.
            get => _conditionalExpression ?? (_conditionalExpression = new ConditionalExpression());
            set => _conditionalExpression = value;
        }

        public TimeSpan LoopDelay { get; set; }
    }
}
