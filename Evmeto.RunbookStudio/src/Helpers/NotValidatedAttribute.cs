/*
 * Empty marker attribute that may be placed only on properties.
 */
using System;

namespace Evmeto.RunbookStudio.Helpers
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NotValidatedAttribute : Attribute
    {
    }
}
