/*
 * Declares two attributes that the C# compiler finds by namespace and name and uses to record
 * nullable reference annotations in metadata. NullableContextAttribute holds one default flag for
 * a scope, and NullableAttribute holds per-type flags.
 */
using System;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableContextAttribute : Attribute
    {
        public readonly byte Flag;

        public NullableContextAttribute(byte flag)
        {
            Flag = flag;
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        public NullableAttribute(byte flag)
        {
            // A single flag is wrapped in a one-element array, so readers always see NullableFlags
            // as an array.
            NullableFlags = new byte[] { flag };
        }

        public NullableAttribute(byte[] flags)
        {
            // Stores the caller's array itself, not a copy.
            NullableFlags = flags;
        }
    }
}
