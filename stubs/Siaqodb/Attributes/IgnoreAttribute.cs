// Stand-in for Siaqodb (not served by any registry here): the storage attribute [Ignore].
using System;

namespace Sqo.Attributes
{
    /// <summary>
    /// Marks a field or property that the store does not keep.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class IgnoreAttribute : Attribute
    {
    }
}
