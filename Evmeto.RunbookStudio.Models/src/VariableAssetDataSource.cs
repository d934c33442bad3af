namespace Evmeto.RunbookStudio.Models
{
  using EnsureThat;

  using Evmeto.RunbookStudio.Common.Extensions;

  using Newtonsoft.Json;

  /// <summary>
  /// Represents a <see cref="IDataSource"/> that contains a Variable Asset.
  /// </summary>
  /// <seealso cref="Models.IDataSource" />
  public sealed class VariableAssetDataSource : IDataSource
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="VariableAssetDataSource"/> class.
    /// </summary>
    /// <param name="variableName">Name of the variable.</param>
    public VariableAssetDataSource(string variableName) => VariableName = Ensure.String.IsNotNull(variableName, nameof(variableName));

    /// <summary>
    /// Initializes a new instance of the <see cref="VariableAssetDataSource"/> class.
    /// </summary>
    [JsonConstructor]
    public VariableAssetDataSource()
    {
      // Used by JSON deserialization; an empty name shows as "Undefined" in ToString.
      VariableName = string.Empty;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="VariableAssetDataSource"/> class.
    /// </summary>
    /// <param name="other">The other.</param>
    /// <exception cref="System.ArgumentNullException"><paramref name="other" />.</exception>
    public VariableAssetDataSource(VariableAssetDataSource other)
    {
      // Both properties are strings, so this shallow copy is independent of the source.
      EnsureArg.IsNotNull(other, nameof(other));
      VariableName = other.VariableName;
      TypeName = other.TypeName;
    }

    /// <summary>
    /// Gets or sets the name of the variable.
    /// </summary>
    public string VariableName { get; set; }

    /// <summary>
    /// Gets or sets the name of the type.
    /// </summary>
    public string TypeName { get; set; }

    /// <inheritdoc />
    public void Accept(IDataSourceVisitor visitor)
    {
      // A null visitor throws here, before Visit is called.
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
      // Example: "Env" gives "Env (Variable)", while null or empty gives "Undefined (Variable)".
      return (VariableName.IsNullOrEmpty() ? "Undefined" : VariableName) + " (Variable)";
    }
  }
}
