/*
 * Empty marker attribute that the compiler applies to the types it embeds.
 */
#pragma warning disable IDE0040 // This file declares types in the 'Microsoft.CodeAnalysis' namespace, so the accessibility modifiers are required

using System;

namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : Attribute
    {
    }
}
