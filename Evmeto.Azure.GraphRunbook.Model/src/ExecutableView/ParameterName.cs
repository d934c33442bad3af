/*
 * Case-insensitive parameter name that can serve as a dictionary key and converts implicitly from
 * a string.
 */
using System;
using System.Runtime.Serialization;

namespace Evmeto.Azure.GraphRunbook.Model.ExecutableView
{
    [Serializable]
    public class ParameterName : CaseInsensitiveName<ParameterName>
    {
        public ParameterName(string name)
            : base(name)
        {
        }

        public ParameterName(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        
        /// <summary>
        /// Conversion goes through the base check, so a null or blank string throws at the point of
        /// conversion.
        /// </summary>
        public static implicit operator ParameterName(string name)
        {
            return new ParameterName(name);
        }
    }
}
