namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// A <see cref="IDataSource"/> whose value will be an empty string.
    /// </summary>
    public sealed class EmptyStringConstantValueDataSource : IDataSource
    {
        /// <summary>
        /// Gets the empty string.
        /// </summary>
        public object Value { get; } = string.Empty;

        /// <summary>
        /// Gets a string identifying the type of data that this DataSource provides.
        /// </summary>
        public string TypeName => typeof(string).FullName;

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
        /// Accepts an <see cref="IDataSource{T}" />.
        /// </summary>
        /// <param name="visitor">A visitor.</param>
        /// <returns>
        /// The result of visiting this <see cref="IDataSource{T}" /> instance.
        /// </returns>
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
            // Shown as a label because an empty value would otherwise render as blank text.
            return "(Empty string)";
        }
    }
}
