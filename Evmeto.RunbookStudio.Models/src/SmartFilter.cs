namespace Evmeto.RunbookStudio.Models
{
  using System.Collections.Generic;
  using System.Linq;

  using EnsureThat;

  using Newtonsoft.Json;

  /// <summary>
  /// Class SmartFilter.
  /// </summary>
  public sealed class SmartFilter
  {
    private List<SmartOption> _values;

    /// <summary>
    /// Initializes a new instance of the <see cref="SmartFilter" /> class.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <param name="displayName">The optional display name. If not specified, the identifier is used in its place.</param>
    [JsonConstructor]
    public SmartFilter(string id, string displayName = null)
    {
      Id = id;
      // When no display name is given, the Id is used instead; for example ("Name") gives a
      // DisplayName of "Name".
      DisplayName = displayName ?? id;
      // Filters are typed as string unless a caller changes the type name.
      TypeName = typeof(string).FullName;
      // The default set holds the equality and text relations only.
      Relations =
        Relations.EqualTo |
        Relations.NotEqualTo |
        Relations.Matches |
        Relations.DoesNotMatch |
        Relations.StartsWith |
        Relations.EndsWith |
        Relations.Contains |
        Relations.DoesNotContain;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SmartFilter"/> class.
    /// </summary>
    /// <param name="other">The other.</param>
    /// <exception cref="System.ArgumentNullException"><paramref name="other"/>.</exception>
    public SmartFilter(SmartFilter other)
    {
      Ensure.Any.IsNotNull(other, nameof(other));

      Id = other.Id;
      DisplayName = other.DisplayName;
      Description = other.Description;
      Relations = other.Relations;
      TypeName = other.TypeName;
      IsIgnoreCaseSupported = other.IsIgnoreCaseSupported;
      // Values and Description are JSON-ignored, so only this copy constructor carries them over;
      // deserialization does not.
      Values = other.Values.Select(x => new SmartOption(x)).ToList();
    }

    /// <summary>
    /// Gets the identifier.
    /// </summary>
    public string Id { get; }

    /// <summary>
    /// Gets or sets the name of the type.
    /// </summary>
    /// <value>The name of the type.</value>
    public string TypeName { get; set; }

    /// <summary>
    /// Gets or sets the description.
    /// </summary>
    /// <value>The description.</value>
    [JsonIgnore]
    public string Description { get; set; }

    /// <summary>
    /// Gets or sets the relations.
    /// </summary>
    /// <value>The relations.</value>
    public Relations Relations { get; set; }

    /// <summary>
    /// Gets or sets the display name.
    /// </summary>
    /// <value>The display name.</value>
    public string DisplayName { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is ignore case supported.
    /// </summary>
    public bool IsIgnoreCaseSupported { get; set; }

    /// <summary>
    /// Gets the values.
    /// </summary>
    /// <value>The values.</value>
    [JsonIgnore]
    public IList<SmartOption> Values
    {
      // Lazily creates the list, so the property never returns null on read.
      get => _values ?? (_values = new List<SmartOption>());
      // Stores a snapshot of the supplied sequence; null throws here.
      set => _values = value.ToList();
    }

    /// <inheritdoc />
    public override string ToString() => Description;
  }
}
