namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Indicates code that was copied into another assembly.
    /// </summary>
    internal sealed class EmbeddedAttribute : global::System.Attribute
    {
        public EmbeddedAttribute()
        {
        }
    }
}
