/*
 * Serializable name value for automation assets that adds only constructors to its base class, one
 * of them public for BinaryFormatter to rebuild instances.
 */
namespace Evmeto.Azure.GraphRunbook.Model.ExecutableView
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class AutomationAssetName : CaseInsensitiveName<AutomationAssetName>
    {
        public AutomationAssetName(string name) : base(name)
        {
        }

        public AutomationAssetName(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
