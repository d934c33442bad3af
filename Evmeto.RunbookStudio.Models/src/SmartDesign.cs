namespace Evmeto.RunbookStudio.Models
{
  using System.Collections.Generic;
  using System.Linq;

  using EnsureThat;

  using Newtonsoft.Json;

  /// <summary>
  /// Class SmartDesign.
  /// </summary>
  public sealed class SmartDesign
  {
    /// <summary>
    /// Each list is created on first read, so the copy constructor can AddRange into them directly.
    /// </summary>
    private List<Parameter> _parameters;
    private List<SmartFilter> _filters;
    private List<SmartOutput> _outputs;
    private List<string> _outputTypes;

    /// <summary>
    /// Initializes a new instance of the <see cref="SmartDesign" /> class.
    /// </summary>
    /// <param name="other">The other.</param>
    /// <exception cref="System.ArgumentNullException"><paramref name="other"/>.</exception>
    public SmartDesign(SmartDesign other)
    {
      // This check has no parameter name, unlike the checks in the other copy constructors.
      EnsureArg.IsNotNull(other);

      // Filters, parameters and outputs are cloned item by item, so the copy shares none of them.
      Filters.AddRange(other.Filters.Select(x => new SmartFilter(x)));
      Parameters.AddRange(other.Parameters.Select(x => new Parameter(x)));
      Outputs.AddRange(other.Outputs.Select(x => new SmartOutput(x)));
      // The output type names are strings, so a shallow copy of the list is enough.
      OutputTypes.AddRange(other.OutputTypes);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SmartDesign"/> class.
    /// </summary>
    [JsonConstructor]
    public SmartDesign()
    {
    }

    /// <summary>
    /// Gets or sets the parameters.
    /// </summary>
    /// <value>The parameters.</value>
    public List<Parameter> Parameters
    {
      get => _parameters ?? (_parameters = new List<Parameter>());
      // Unlike ParameterSet, the setter keeps the caller's list as it is, so later changes the
      // caller makes are seen here.
      set => _parameters = value;
    }

    /// <summary>
    /// Gets or sets the filters.
    /// </summary>
    /// <value>The filters.</value>
    public List<SmartFilter> Filters
    {
      get => _filters ?? (_filters = new List<SmartFilter>());
      set => _filters = value;
    }

    /// <summary>
    /// Gets or sets the outputs.
    /// </summary>
    /// <value>The outputs.</value>
    public List<SmartOutput> Outputs
    {
      get => _outputs ?? (_outputs = new List<SmartOutput>());
      set => _outputs = value;
    }

    /// <summary>
    /// Lazily creates an empty list of output type names.
    /// </summary>
    public List<string> OutputTypes
    {
      get => _outputTypes ?? (_outputTypes = new List<string>());
      set => _outputTypes = value;
    }
  }
}
