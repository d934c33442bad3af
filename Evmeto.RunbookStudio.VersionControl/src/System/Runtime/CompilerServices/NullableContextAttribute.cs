/*
 * Internal definition of the compiler attribute that gives one default nullable flag to a whole
 * type or method, so its members need no NullableAttribute each.
 */
#pragma warning disable IDE0040 // This file declares types in the 'System.Runtime.CompilerServices' namespace, so the accessibility modifiers are required

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Copied from C# compiler
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Struct | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableContextAttribute : Attribute
    {
        public readonly byte Flag;

        public NullableContextAttribute(byte b)
        {
            // The single default flag, set once here and readonly afterwards.
            Flag = b;
        }
    }
}
