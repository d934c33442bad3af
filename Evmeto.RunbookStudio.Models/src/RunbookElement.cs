namespace Evmeto.RunbookStudio.Models
{
  using System;

  using EnsureThat;

  using Newtonsoft.Json;

  /// <summary>
  /// Represents the base class for a distinct element within the context of a <see cref="RunbookBase"/>.
  /// </summary>
  public abstract class RunbookElement
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="RunbookElement"/> class.
    /// </summary>
    /// <param name="id">An optional unique identifier. If none is supplied, a <see cref="Guid"/> string is used.</param>
    protected RunbookElement(string id = null)
    {
      // ToString() with no format uses the same hyphenated "D" form that RunbookBase asks for
      // explicitly.
      Id = id ?? Guid.NewGuid().ToString();
      // Elements start enabled; only an explicit change or a copy from a disabled element turns
      // this off.
      IsEnabled = true;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="RunbookElement"/> class.
    /// </summary>
    /// <param name="other">The other.</param>
    /// <exception cref="System.ArgumentNullException"><paramref name="other"/>.</exception>
    protected RunbookElement(RunbookElement other)
    {
      EnsureThat.Ensure.Any.IsNotNull(other, nameof(other));

      // The copy keeps the Id, so identity-based comparisons treat the copy and the source as the
      // same element.
      Id = other.Id;
      Name = other.Name;
      Description = other.Description;
      StrokeColor = other.StrokeColor;
      // Runbook is not copied, so the copy stays unattached until the caller sets it.
      IsEnabled = other.IsEnabled;
    }

    /// <summary>
    /// Gets or sets the activity identifier.
    /// </summary>
    public string Id { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="RunbookElement"/> is enabled.
    /// </summary>
    public bool IsEnabled { get; set; }

    /// <summary>
    /// Gets or sets the name of this element within the Runbook canvas.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the description.
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Gets or sets the Runbook to which the element belongs.
    /// </summary>
    [JsonIgnore]
    public IGraphicalRunbook Runbook { get; set; }

    /// <summary>
    /// Gets or sets the color of the stroke.
    /// </summary>
    public string StrokeColor { get; set; }

    /// <summary>
    /// Returns a <see cref="RunbookElement" /> that is a copy of the current instance.
    /// </summary>
    /// <returns>A deep copy of the current <see cref="RunbookElement" /> object.</returns>
    public abstract RunbookElement Copy();

    /// <inheritdoc />
    public override string ToString() => Name;
  }
}
