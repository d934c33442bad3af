// Stand-in for Siaqodb (not served by any registry here): the storage attribute [Text].
using System;

namespace Sqo.Attributes
{
    /// <summary>
    /// Marks a string field or property of any length, stored as text.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class TextAttribute : Attribute
    {
    }
}
