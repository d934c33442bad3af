namespace Evmeto.RunbookStudio.Models
{
  using EnsureThat;

  using Evmeto.RunbookStudio.Common.Extensions;

  using Newtonsoft.Json;

  /// <summary>
  /// Represents a <see cref="IDataSource"/> that contains the value of a Runbook parameter.
  /// </summary>
  /// <seealso cref="Models.IDataSource" />
  public sealed class RunbookParameterDataSource : IDataSource
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="RunbookParameterDataSource"/> class.
    /// </summary>
    /// <param name="parameterName">The parameter.</param>
    public RunbookParameterDataSource(string parameterName) => ParameterName = Ensure.String.IsNotNull(parameterName, nameof(parameterName));

    /// <summary>
    /// Initializes a new instance of the <see cref="RunbookParameterDataSource"/> class.
    /// </summary>
    [JsonConstructor]
    public RunbookParameterDataSource()
    {
      // Used by JSON deserialization; an empty name shows as "Undefined" in ToString until a name
      // is set.
      ParameterName = string.Empty;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="RunbookParameterDataSource"/> class.
    /// </summary>
    /// <param name="other">The other.</param>
    /// <exception cref="System.ArgumentNullException"><paramref name="other" />.</exception>
    public RunbookParameterDataSource(RunbookParameterDataSource other)
    {
      // The copy is shallow, but both properties are strings, so nothing is shared in a way that
      // can be changed.
      EnsureArg.IsNotNull(other, nameof(other));
      ParameterName = other.ParameterName;
      // TypeName may be null, because neither the other constructors nor this one give it a
      // default.
      TypeName = other.TypeName;
    }

    /// <summary>
    /// Gets or sets the parameter identifier.
    /// </summary>
    public string ParameterName { get; set; }

    /// <summary>
    /// Gets or sets the name of the type.
    /// </summary>
    public string TypeName { get; set; }

    /// <inheritdoc />
    public void Accept(IDataSourceVisitor visitor)
    {
      // A null visitor throws ArgumentNullException here and is never dispatched.
      Ensure.Any.IsNotNull(visitor, nameof(visitor));
      visitor.Visit(this);
    }

    /// <inheritdoc />
    public T Accept<T>(IDataSourceVisitor<T> visitor)
    {
      Ensure.Any.IsNotNull(visitor, nameof(visitor));
      return visitor.Visit(this);
    }

    /// <inheritdoc />
    public override string ToString()
    {
      // Example: "Count" gives "Count (Runbook input)", while null or empty gives "Undefined
      // (Runbook input)".
      return (ParameterName.IsNullOrEmpty() ? "Undefined" : ParameterName) + " (Runbook input)";
    }
  }
}
