/*
 * Attribute that attaches a name string to a field or property; it stores nothing else.
 */
namespace Evmeto.Azure.GraphRunbook.Model.Utilities
{
    using System;

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    internal class SerializedAttribute : Attribute
    {
        public SerializedAttribute(string name)
        {
            this.Name = name;
        }

        public string Name { get; }
    }
}
