namespace Evmeto.RunbookStudio.Models
{
  using System;

  using EnsureThat;

  using Newtonsoft.Json;

  /// <summary>
  /// Class RunbookParameter.
  /// </summary>
  public sealed class RunbookParameter
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="RunbookParameter" /> class.
    /// </summary>
    /// <param name="id">The optional identifier.</param>
    [JsonConstructor]
    public RunbookParameter(string id = null) => Id = id ?? Guid.NewGuid().ToString();

    /// <summary>
    /// Initializes a new instance of the <see cref="RunbookParameter" /> class.
    /// </summary>
    /// <param name="other">The other.</param>
    /// <exception cref="System.ArgumentNullException"><paramref name="other"/>.</exception>
    public RunbookParameter(RunbookParameter other)
    {
      // Checks for null before any field is read, so a null source fails before anything is
      // assigned.
      Ensure.Any.IsNotNull(other, nameof(other));

      // Id is read-only, so a copy always shares the source's identifier.
      Id = other.Id;
      // DefaultValue is an object, so reference values are shared between the copy and the source,
      // not cloned.
      DefaultValue = other.DefaultValue;
      Description = other.Description;
      IsRequired = other.IsRequired;
      Name = other.Name;
      Position = other.Position;
      // Runbook is not copied; the copy has no owning Runbook until one is assigned.
      TypeName = other.TypeName;
    }

    /// <summary>
    /// Gets or sets the default value.
    /// </summary>
    public object DefaultValue { get; set; }

    /// <summary>
    /// Gets or sets the description.
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Gets the identifier.
    /// </summary>
    /// <value>
    /// The identifier.
    /// </value>
    public string Id { get; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is required.
    /// </summary>
    public bool IsRequired { get; set; }

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the position.
    /// </summary>
    public int Position { get; set; }

    /// <summary>
    /// Gets or sets the type name.
    /// </summary>
    public string TypeName { get; set; } = typeof(string).FullName;

    /// <summary>
    /// Gets or sets the Runbook.
    /// </summary>
    [JsonIgnore]
    public IGraphicalRunbook Runbook { get; set; }

    /// <inheritdoc />
    public override string ToString() => Name;
  }
}
