/*
 * Wraps a name string as a serializable activity-name value, with an implicit conversion so a
 * plain string can be passed wherever an ActivityName is expected.
 */
namespace Evmeto.Azure.GraphRunbook.Model.ExecutableView
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class ActivityName : CaseInsensitiveName<ActivityName>
    {
        public ActivityName(string name) : base(name)
        {
        }

        /// <summary>
        /// BinaryFormatter uses this when it rebuilds an instance; all the work is left to the base
        /// class.
        /// </summary>
        private ActivityName(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public static implicit operator ActivityName(string name)
        {
            return new ActivityName(name);
        }
    }
}
