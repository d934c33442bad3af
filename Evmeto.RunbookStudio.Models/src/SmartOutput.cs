namespace Evmeto.RunbookStudio.Models
{
  using EnsureThat;

  using Newtonsoft.Json;

  /// <summary>
  /// Class SmartOutput.
  /// </summary>
  public sealed class SmartOutput
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="SmartOutput" /> class.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <param name="displayName">The optional display name. If not specified, the identifier is used in its place.</param>
    [JsonConstructor]
    public SmartOutput(string id, string displayName = null)
    {
      Id = id;
      // When no display name is given, the Id is used instead.
      DisplayName = displayName ?? id;
      // Outputs are typed as string by default.
      TypeName = typeof(string).FullName;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SmartOutput"/> class.
    /// </summary>
    /// <param name="other">The other.</param>
    /// <exception cref="System.ArgumentNullException"><paramref name="other"/>.</exception>
    public SmartOutput(SmartOutput other)
    {
      Ensure.Any.IsNotNull(other, nameof(other));

      Id = other.Id;
      DisplayName = other.DisplayName;
      Description = other.Description;
      // Every property is a string, so this copy is independent of the source.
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
    /// Gets or sets the display name.
    /// </summary>
    public string DisplayName { get; set; }

    /// <summary>
    /// Gets or sets the description.
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Gets or sets the name of the type.
    /// </summary>
    public string TypeName { get; set; }

    /// <inheritdoc />
    public override string ToString() => DisplayName + " (" + Id + ")";
  }
}
