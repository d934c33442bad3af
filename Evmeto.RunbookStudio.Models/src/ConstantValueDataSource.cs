using Evmeto.RunbookStudio.Common.Extensions;
using Newtonsoft.Json;
using System;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// A <see cref="IDataSource"/> whose value is a constant value.
    /// </summary>
    public sealed class ConstantValueDataSource : IDataSource
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConstantValueDataSource"/> class.
        /// </summary>
        /// <remarks>Use for deserialization only.</remarks>
        [JsonConstructor]
        public ConstantValueDataSource(object value = null, string typeName = null)
        {
            Value = value;
            // An explicit type name wins; otherwise it comes from the runtime type of the value,
            // and it stays null when both are null.
            TypeName = typeName ?? value?.GetType().FullName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConstantValueDataSource"/> class.
        /// </summary>
        /// <param name="other">An instance of <see cref="ConstantValueDataSource"/> to copy.</param>
        public ConstantValueDataSource(ConstantValueDataSource other)
        {
            EnsureThat.EnsureArg.IsNotNull(other, nameof(other));

            // The value reference is shared, so a mutable value is not deep-copied.
            Value = other.Value;
            TypeName = other.TypeName;
        }

        /// <summary>
        /// Gets or sets the data source value.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Gets a string identifying the type of data that this DataSource provides.
        /// </summary>
        public string TypeName { get; set; }

        /// <summary>
        /// Accepts an <see cref="IDataSourceVisitor"/>.
        /// </summary>
        /// <param name="visitor">A visitor.</param>
        public void Accept(IDataSourceVisitor visitor)
        {
            EnsureThat.Ensure.Any.IsNotNull(visitor, nameof(visitor));

            visitor.Visit(this);
        }

        /// <summary>
        /// Accepts an <see cref="IDataSource{T}"/>.
        /// </summary>
        /// <param name="visitor">A visitor.</param>
        /// <returns>The result of visiting this <see cref="IDataSource{T}"/> instance.</returns>
        public T Accept<T>(IDataSourceVisitor<T> visitor)
        {
            EnsureThat.Ensure.Any.IsNotNull(visitor, nameof(visitor));

            return visitor.Visit(this);
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // Values whose text is empty, such as an empty string, are shown as unconfigured.
            if (Value == null || Value.ToString().IsNullOrEmpty())
            {
                return "Must Configure (Constant value)";
            }

            var type = Value.GetType();
            var typeCode = Type.GetTypeCode(type);

            // These structs are checked by type first because their TypeCode is Object and would
            // fall to the default format.
            if (type == typeof(DateTimeOffset))
            {
                // The O format keeps the offset, e.g. '2020-01-02T03:04:05.0000000+01:00'.
                return $"'{Value:O}'  (Constant value)";
            }

            if (type == typeof(TimeSpan))
            {
                return $"'{Value:c}'  (Constant value)";
            }

            switch (typeCode)
            {
                case TypeCode.Single:
                case TypeCode.Double:
                    // R round-trips floating values, so 0.1 is shown exactly as stored and not
                    // rounded.
                    return $"{Value:R} (Constant value)";
                case TypeCode.DateTime:
                    // The u format prints a sortable universal pattern, e.g. 2020-01-02 03:04:05Z.
                    return $"{Value:u} (Constant value)";
                default:
                    return $"{Value} (Constant value)";
            }
        }
    }
}
