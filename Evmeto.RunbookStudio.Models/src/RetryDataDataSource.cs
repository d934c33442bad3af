using EnsureThat;
using Newtonsoft.Json;
using System;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// This is the value for $RetryData
    /// </summary>
    public sealed class RetryDataDataSource : IDataSource
    {
        /// <summary>
        /// Constructs a new RetryDataDataSource with specified type
        /// </summary>
        /// <param name="retryDataType">RetryDataType to use</param>
        /// <param name="typeName">Type of the value</param>
        public RetryDataDataSource(RetryDataType retryDataType, string typeName)
        {
            // Nothing checks that typeName fits the chosen RetryDataType.
            RetryDataType = retryDataType;
            TypeName = typeName;
        }

        [JsonConstructor]
        public RetryDataDataSource()
        {
            // The JSON default is the attempt count, typed as System.Int32.
            RetryDataType = RetryDataType.NumberOfAttempts;
            TypeName = typeof(int).FullName;
        }

        /// <summary>
        /// This is a strongly-typed copy constructor
        /// </summary>
        public RetryDataDataSource(RetryDataDataSource other)
        {
            Ensure.Any.IsNotNull(other, nameof(other));

            RetryDataType = other.RetryDataType;
            TypeName = other.TypeName;
        }

        /// <summary>
        /// Specifies what the value of $RetryData should be
        /// </summary>
        public RetryDataType RetryDataType { get; set; }

        public void Accept(IDataSourceVisitor visitor)
        {
            // A null visitor throws ArgumentNullException before dispatch.
            Ensure.Any.IsNotNull(visitor, nameof(visitor));
            visitor.Visit(this);
        }

        public T Accept<T>(IDataSourceVisitor<T> visitor)
        {
            Ensure.Any.IsNotNull(visitor, nameof(visitor));
            return visitor.Visit(this);
        }

        /// <summary>
        /// Type for the property
        /// </summary>
        public string TypeName { get; set; }

        public override string ToString()
        {
            // Any value outside the three named cases shows as "Not configured".
            switch (RetryDataType)
            {
                case RetryDataType.NumberOfAttempts:
                    return "Number of attempts (RetryData)";

                case RetryDataType.OutputCount:
                    return "Output count (RetryData)";

                case RetryDataType.TotalDuration:
                    return "Total duration (RetryData)";

                default:
                    return "Not configured (RetryData)";
            }
        }
    }
}
