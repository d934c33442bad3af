namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// Holds a value, such as a runbook's content, that is stored apart from its owner.
    /// </summary>
    /// <typeparam name="T">The type of the value.</typeparam>
    public sealed class ValueHolder<T> : IValueLoader<T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ValueHolder{T}"/> class with the default value.
        /// </summary>
        public ValueHolder()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueHolder{T}"/> class.
        /// </summary>
        /// <param name="value">The value.</param>
        public ValueHolder(T value)
        {
            Value = value;
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public T Value { get; set; }

        /// <summary>
        /// Wraps a value, so a plain value can be assigned where a holder is expected.
        /// </summary>
        public static implicit operator ValueHolder<T>(T value) => new ValueHolder<T>(value);

        /// <inheritdoc />
        public T Load() => Value;

        /// <inheritdoc />
        public override string ToString() => Value?.ToString() ?? string.Empty;
    }
}
