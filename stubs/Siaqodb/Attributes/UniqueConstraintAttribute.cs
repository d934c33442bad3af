// Stand-in for Siaqodb (not served by any registry here): the storage attribute [UniqueConstraint].
using System;

namespace Sqo.Attributes
{
    /// <summary>
    /// Marks a field or property whose value must be unique among the stored objects of its type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class UniqueConstraintAttribute : Attribute
    {
    }
}
