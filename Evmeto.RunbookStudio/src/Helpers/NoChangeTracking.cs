/*
 * Marks a property that IsTracked reports as not tracked.
 */
using System;

namespace Evmeto.RunbookStudio.Helpers
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NoChangeTracking : Attribute
    {
    }
}
