/*
 * Value read from a named activity's output or error stream, following a field path inside it.
 */
using System.Collections.Generic;

namespace Evmeto.Azure.GraphRunbook.Model.ExecutableView
{
    public interface IActivityOutputValueDescriptor : IValueDescriptor
    {
        ActivityName ActivityName { get; }
        IEnumerable<string> FieldPath { get; }
        LinkStreamType StreamType { get; }
    }
}
