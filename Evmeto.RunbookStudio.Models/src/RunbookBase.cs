namespace Evmeto.RunbookStudio.Models
{
  using System;

  using EnsureThat;

  using Newtonsoft.Json;
  using Newtonsoft.Json.Converters;

  /// <summary>
  /// Represents the base class for a Runbook
  /// </summary>
  public abstract class RunbookBase
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="RunbookBase"/> class.
    /// </summary>
    /// <param name="id">An optional unique identifier. If none is supplied, a <see cref="Guid"/> string is used.</param>
    protected RunbookBase(string id = null)
    {
      // The "D" format gives the hyphenated 36-character form, for example 8 hex digits, then 4,
      // 4, 4 and 12.
      Id = id ?? Guid.NewGuid().ToString("D");
      // New Runbooks start with no Runbook-name tracing; copies keep whatever setting the source
      // had.
      LogActivityTrace = LogActivityTrace.None;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="RunbookBase"/> class.
    /// </summary>
    /// <param name="other">The other.</param>
    /// <exception cref="System.ArgumentNullException"><paramref name="other"/>.</exception>
    protected RunbookBase(RunbookBase other)
    {
      EnsureThat.Ensure.Any.IsNotNull(other, nameof(other));

      // The copy keeps the same Id, so a copy stands for the same Runbook and is not a new one.
      Id = other.Id;
      Name = other.Name;
      Description = other.Description;
      LogProgress = other.LogProgress;
      LogVerbose = other.LogVerbose;
      LogActivityTrace = other.LogActivityTrace;
      // RunbookType is copied last, but nothing here depends on the order of these assignments.
      RunbookType = other.RunbookType;
    }

    /// <summary>
    /// Gets or sets the Runbook identifier.
    /// </summary>
    public string Id { get; set; }

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the description.
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether activities will generate Progress events when executed.
    /// </summary>
    public bool LogProgress { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether activities will generate Verbose events when executed.
    /// </summary>
    public bool LogVerbose { get; set; }

    /// <summary>
    /// Gets or sets a value indicating when the Runbook name should be logged.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public LogActivityTrace LogActivityTrace { get; set; }

    /// <summary>
    /// Gets or sets a value indicating what type of Runbook this is.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public RunbookType RunbookType { get; set; }

    /// <inheritdoc />
    public override string ToString() => Name;
  }
}
