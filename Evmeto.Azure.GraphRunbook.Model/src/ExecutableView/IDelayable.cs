/*
 * Exposes a single delay duration as a TimeSpan for implementing types.
 */
using System;

namespace Evmeto.Azure.GraphRunbook.Model.ExecutableView
{
    public interface IDelayable
    {
        TimeSpan Delay { get; }
    }
}
