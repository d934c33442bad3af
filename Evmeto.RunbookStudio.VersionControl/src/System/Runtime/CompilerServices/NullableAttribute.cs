/*
 * Internal definition of the nullable-metadata attribute the C# compiler applies to signatures, so
 * annotations can be emitted where the framework lacks it.
 */
#pragma warning disable IDE0040 // This file declares types in the 'System.Runtime.CompilerServices' namespace, so the accessibility modifiers are required

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Copied from C# compiler
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        /// <summary>
        /// Holds one flag per type position in the annotated signature.
        /// </summary>
        public readonly byte[] NullableFlags;

        public NullableAttribute(byte b)
        {
            // Wraps the single flag in a one-element array, so readers handle only the array form.
            NullableFlags = new[] { b };
        }

        public NullableAttribute(byte[] b)
        {
            // Stores the caller's array as given.
            NullableFlags = b;
        }
    }
}
