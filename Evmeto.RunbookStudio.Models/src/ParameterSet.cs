namespace Evmeto.RunbookStudio.Models
{
  using System.Collections.Generic;
  using System.Linq;

  using EnsureThat;

  using Newtonsoft.Json;

  /// <summary>
  /// Represents a set of <see cref="Models.Parameter"/>s that are used together with an activity.
  /// </summary>
  public sealed class ParameterSet
  {
    private List<Parameter> _parameters;

    /// <summary>
    /// Initializes a new instance of the <see cref="ParameterSet"/> class.
    /// </summary>
    /// <param name="name">The name.</param>
    [JsonConstructor]
    public ParameterSet(string name)
    {
      // Name is read-only after construction, and the JSON deserializer supplies it through this
      // constructor.
      Name = name;
      // Starts empty rather than null, so readers of OutputTypeName do not need a null check.
      OutputTypeName = string.Empty;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ParameterSet"/> class.
    /// </summary>
    /// <param name="other">The other.</param>
    /// <exception cref="System.ArgumentNullException"><paramref name="other"/>.</exception>
    public ParameterSet(ParameterSet other)
    {
      Ensure.Any.IsNotNull(other, nameof(other));

      Name = other.Name;
      IsDefault = other.IsDefault;
      OutputTypeName = other.OutputTypeName;
      // Each Parameter is copied, so the two sets share no Parameter instances.
      Parameters.AddRange(other.Parameters.Select(x => new Parameter(x)));
      Syntax = other.Syntax;
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is the default parameter set.
    /// </summary>
    public bool IsDefault { get; set; }

    /// <summary>
    /// Gets the name of the parameter set.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Gets or sets the name of the output type.
    /// </summary>
    public string OutputTypeName { get; set; }

    /// <summary>
    /// Gets or sets the parameters.
    /// </summary>
    public List<Parameter> Parameters
    {
      // Lazily creates the list, so AddRange in the copy constructor works on a fresh instance.
      get => _parameters ?? (_parameters = new List<Parameter>());
      // Stores a snapshot of the supplied sequence, so later changes to the caller's collection
      // are not seen; null throws here.
      set => _parameters = value.ToList();
    }

    /// <summary>
    /// Gets or sets the syntax.
    /// </summary>
    public string Syntax { get; set; }
  }
}
