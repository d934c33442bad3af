// Stand-in for the Ensure.That package: the value that Ensure.That(value, name) wraps.
namespace EnsureThat
{
    /// <summary>
    /// A value under guard with its parameter name; each guard returns the same Param so that
    /// guards chain and Value reads the checked value.
    /// </summary>
    public sealed class Param<T>
    {
        public Param(string name, T value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public T Value { get; }

        public Param<T> IsNotNull()
        {
            Ensure.Any.IsNotNull(Value, Name);
            return this;
        }
    }
}
