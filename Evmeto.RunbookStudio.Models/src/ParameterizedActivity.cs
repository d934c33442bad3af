namespace Evmeto.RunbookStudio.Models
{
  using System.Collections.Generic;

  using EnsureThat;

  using Evmeto.RunbookStudio.Common.Extensions;
  using Evmeto.RunbookStudio.Models.Extensions;

  /// <summary>
  /// Represents an activity that can declare and use Runbook parameters
  /// </summary>
  public abstract class ParameterizedActivity : LoopableActivity
  {
    /// <summary>
    /// Created on first read of Parameters, so the getter never returns null unless null is
    /// assigned through the setter.
    /// </summary>
    private IDictionary<string, IDataSource> _parameters;

    /// <summary>
    /// Initializes a new instance of the <see cref="ParameterizedActivity"/> class.
    /// </summary>
    /// <param name="id">An optional unique identifier. If none is supplied, a <see cref="System.Guid"/> string is used.</param>
    protected ParameterizedActivity(string id = null) : base(id)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ParameterizedActivity"/> class.
    /// </summary>
    /// <param name="other">The other.</param>
    /// <exception cref="System.ArgumentNullException"><paramref name="other"/>.</exception>
    protected ParameterizedActivity(ParameterizedActivity other) : base(other)
    {
      // The base copy constructor has already run by this point, so this check guards only the
      // members copied below.
      EnsureThat.Ensure.Any.IsNotNull(other, nameof(other));

      // A fresh dictionary keeps the copy from sharing entries with the source activity.
      Parameters = new Dictionary<string, IDataSource>();
      foreach (var (name, source) in other.Parameters)
      {
        // Each data source is copied, so editing a parameter binding on the copy leaves the
        // original unchanged.
        Parameters[name] = source.Copy();
      }

      ExceptionsToErrors = other.ExceptionsToErrors;
      // CustomParameters is a JSON string, so copying the reference is enough to keep the two
      // instances independent.
      CustomParameters = other.CustomParameters;
    }

    /// <summary>
    /// Gets or sets the custom parameters content in JSON format
    /// </summary>
    public string CustomParameters { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether exceptions in the activity body should be converted to non-terminating errors.
    /// </summary>
    public bool ExceptionsToErrors { get; set; }

    /// <summary>
    /// Gets or sets the data sources for setting the Runbook parameter values used with this activity.
    /// </summary>
    public IDictionary<string, IDataSource> Parameters
    {
      // Lazily creates an empty dictionary, so callers can add entries without checking for null
      // first.
      get => _parameters ?? (_parameters = new Dictionary<string, IDataSource>());
      // Assigning null is accepted; the next read replaces it with a new empty dictionary.
      set => _parameters = value;
    }

    /// <summary>
    /// When overridden in the derived class, gets the <see cref="Parameter"/> corresponding
    /// to the specified identifier, or returns <c>false</c> if the identifier is not found.
    /// </summary>
    /// <param name="id">The parameter identifier.</param>
    /// <param name="parameter">When this method completes, contains the <see cref="Parameter"/> corresponding to the identifier, or <c>null</c> if the identifier was not found.</param>
    /// <returns><c>true</c> if the identifier was found; otherwise, <c>false</c>.</returns>
    public abstract bool TryGetParameter(string id, out Parameter parameter);
  }
}
