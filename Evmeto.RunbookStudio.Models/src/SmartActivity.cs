namespace Evmeto.RunbookStudio.Models
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  using EnsureThat;

  using Evmeto.RunbookStudio.Common.Extensions;

  using Newtonsoft.Json;

  /// <summary>
  /// Class SmartActivity.
  /// </summary>
  public sealed class SmartActivity : ParameterizedActivity
  {
    /// <summary>
    /// Created on first read of Design, so TryGetSmartFilter and TryGetParameter always have a
    /// design to search.
    /// </summary>
    private SmartDesign _smartDesign;
    /// <summary>
    /// Filters and SmartValues are readonly and have no setter; callers change their contents and
    /// never replace them.
    /// </summary>
    private readonly List<FilterValue> _filters = new List<FilterValue>();
    private readonly Dictionary<string, string> _smartValues = new Dictionary<string, string>();

    /// <summary>
    /// Initializes a new instance of the <see cref="SmartActivity" /> class.
    /// </summary>
    /// <param name="activityType">Type of the activity.</param>
    /// <param name="id">The optional identifier.</param>
    [JsonConstructor]
    public SmartActivity(SmartActivityType activityType, string id = null)
      : base(id)
    {
      // The Ensure call throws on a null type before CommandName is read on the next line.
      ActivityType = Ensure.Any.IsNotNull(activityType, nameof(activityType));
      // By default the activity takes the command name as its canvas name.
      Name = activityType.CommandName;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SmartActivity"/> class.
    /// </summary>
    /// <param name="other">The other.</param>
    /// <exception cref="ArgumentNullException"><paramref name="other" />.</exception>
    public SmartActivity(SmartActivity other) : base(other)
    {
      EnsureArg.IsNotNull(other, nameof(other));

      // The activity type is deep-copied, so changes to one activity's type do not reach the copy.
      ActivityType = new SmartActivityType(other.ActivityType);
      ConnectionId = other.ConnectionId;
      // SmartDesign deep-copies its filters, parameters and outputs.
      Design = new SmartDesign(other.Design);
      // Each FilterValue is cloned into the copy's own list.
      Filters.AddRange(other.Filters.Select(x => new FilterValue(x)));
      // The keys and values are strings, so adding the source's pairs gives an independent
      // dictionary.
      SmartValues.AddRange(other.SmartValues);
    }

    /// <summary>
    /// Gets the type of the activity. This refers to the underlying smart activity type, or special activity types such as
    /// "Assign Variable" or "Branch".
    /// </summary>
    /// <value>The activity type.</value>
    public SmartActivityType ActivityType { get; }

    /// <summary>
    /// Gets or sets the connection identifier.
    /// </summary>
    /// <value>The connection identifier.</value>
    public string ConnectionId { get; set; }

    /// <summary>
    /// Gets or sets the smart design.
    /// </summary>
    /// <value>The design.</value>
    public SmartDesign Design
    {
      get => _smartDesign ?? (_smartDesign = new SmartDesign());
      set => _smartDesign = value;
    }

    /// <summary>
    /// Gets the filters.
    /// </summary>
    /// <value>The filters.</value>
    public IList<FilterValue> Filters => _filters;

    /// <summary>
    /// Gets the Smart values.
    /// </summary>
    /// <value>The Smart values.</value>
    public IDictionary<string, string> SmartValues => _smartValues;

    /// <summary>
    /// Tries the get smart filter.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <param name="result">The result.</param>
    /// <returns><c>true</c> if the identifier exists, otherwise <c>false</c>.</returns>
    public bool TryGetSmartFilter(string id, out SmartFilter result)
    {
      // Design is never null here because the getter creates it; Ids are matched with an exact,
      // case-sensitive ordinal comparison.
      result = Design?.Filters.FirstOrDefault(x => x.Id.Equals(id, StringComparison.Ordinal));
      return result != null;
    }

    /// <inheritdoc />
    public override void Accept(IActivityVisitor visitor) => visitor.Visit(this);

    /// <inheritdoc />
    public override T Accept<T>(IActivityVisitor<T> visitor) => visitor.Visit(this);

    /// <inheritdoc />
    public override RunbookElement Copy() => new SmartActivity(this);

    /// <inheritdoc />
    public override bool TryGetParameter(string id, out Parameter parameter)
    {
      // Looks only in Design.Parameters, using string equality on Id, which is ordinal and
      // case-sensitive.
      parameter = Design?.Parameters.FirstOrDefault(x => x.Id == id);
      return parameter != null;
    }
  }
}
