namespace Evmeto.RunbookStudio.Models
{
  using System;

  using Newtonsoft.Json;

  /// <summary>
  /// Class representing an output that is returned from the Runbook.
  /// </summary>
  public sealed class RunbookOutput
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="RunbookOutput" /> class.
    /// </summary>
    /// <param name="id">The optional identifier.</param>
    [JsonConstructor]
    public RunbookOutput(string id = null) => Id = id ??  Guid.NewGuid().ToString();

    /// <summary>
    /// Initializes a new instance of the <see cref="RunbookOutput" /> class.
    /// </summary>
    /// <param name="other">The other.</param>
    /// <exception cref="System.ArgumentNullException"><paramref name="other"/>.</exception>
    public RunbookOutput(RunbookOutput other)
    {
      // Unlike the other types, this one checks for null directly, but it throws the same
      // ArgumentNullException.
      if (other == null) throw new ArgumentNullException(nameof(other));

      // Id has no setter, so it can only be set here or through the JSON constructor.
      Id = other.Id;
      // Runbook is deliberately left unset, because it is not serialized and has to be reattached
      // by the owner.
      TypeName = other.TypeName;
    }

    /// <summary>
    /// Gets the identifier.
    /// </summary>
    /// <value>
    /// The identifier.
    /// </value>
    public string Id { get; }

    /// <summary>
    /// Gets or sets the Runbook.
    /// </summary>
    [JsonIgnore]
    public IGraphicalRunbook Runbook { get; set; }

    /// <summary>
    /// Gets or sets the name of the type of data returned.
    /// </summary>
    public string TypeName { get; set; }

    /// <inheritdoc />
    public override string ToString() => TypeName;
  }
}
