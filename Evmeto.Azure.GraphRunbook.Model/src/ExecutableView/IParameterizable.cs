/*
 * Parameter values keyed by case-insensitive ParameterName, plus a separate string of custom
 * parameters.
 */
using System.Collections.Generic;

namespace Evmeto.Azure.GraphRunbook.Model.ExecutableView
{
    public interface IParameterizable
    {
        IDictionary<ParameterName, IValueDescriptor> Parameters { get; }
        string CustomParameters { get; }
    }
}
