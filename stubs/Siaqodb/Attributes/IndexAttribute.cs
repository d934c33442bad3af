// Stand-in for Siaqodb (not served by any registry here): the storage attribute [Index].
using System;

namespace Sqo.Attributes
{
    /// <summary>
    /// Marks a field or property that the store indexes for queries.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class IndexAttribute : Attribute
    {
    }
}
