namespace Evmeto.RunbookStudio.Models
{
  using System.Collections.Generic;
  using System.Linq;

  using EnsureThat;

  using Evmeto.RunbookStudio.Common.Extensions;

  /// <summary>
  /// Represents a path within an <see cref="IGraphicalRunbook"/>.
  /// </summary>
  public sealed class RunbookPath
  {
    /// <summary>
    /// All links are looked up through this Runbook, so a copied path shares it with the source
    /// path.
    /// </summary>
    private readonly IGraphicalRunbook _runbook;
    /// <summary>
    /// The activities are kept in the order they were added; a link joins each pair of neighbours.
    /// </summary>
    private readonly IList<Activity> _activities = new List<Activity>();
    /// <summary>
    /// There is always one fewer link than activities once the path is non-empty, for example 3
    /// activities and 2 links.
    /// </summary>
    private readonly IList<ActivityLink> _links = new List<ActivityLink>();

    /// <summary>
    /// Initializes a new instance of the <see cref="RunbookPath"/> class.
    /// </summary>
    /// <param name="other">The other.</param>
    public RunbookPath(RunbookPath other)
    {
      Ensure.Any.IsNotNull(other, nameof(other));
      _runbook = other._runbook;
      // Copies the lists but not the activities, so both paths refer to the same Activity
      // instances.
      _activities.AddRange(other._activities);
      _links.AddRange(other._links);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="RunbookPath" /> class.
    /// </summary>
    /// <param name="runbook">The Runbook.</param>
    public RunbookPath(IGraphicalRunbook runbook)
    {
      // The Runbook is required, because Add has to resolve the link between consecutive
      // activities.
      _runbook = Ensure.Any.IsNotNull(runbook, nameof(runbook));
    }

    /// <summary>
    /// Gets the activities.
    /// </summary>
    /// <value>The activities.</value>
    public IEnumerable<Activity> Activities => _activities;

    /// <summary>
    /// Gets the number of activities in the path.
    /// </summary>
    public int Count => _activities.Count;

    /// <summary>
    /// Gets a value indicating whether this path corresponds to a sequence of activities.
    /// </summary>
    public bool IsSequence => _links.Any(x => x.LinkType == LinkType.Sequence);

    /// <summary>
    /// Gets a value indicating whether this path corresponds to a pipeline of activities.
    /// </summary>
    public bool IsPipeline => _links.All(x => x.LinkType == LinkType.Pipeline);

    /// <summary>
    /// Gets the last activity.
    /// </summary>
    /// <value>The last.</value>
    public Activity Last => _activities.Any() ? _activities.Last() : null;

    /// <summary>
    /// Adds the specified activity.
    /// </summary>
    /// <param name="activity">The activity.</param>
    public void Add(Activity activity)
    {
      Ensure.Any.IsNotNull(activity, nameof(activity));

      // The previous last activity must be read before the new one is appended, or the link would
      // join the activity to itself.
      var lastActivity = Last;
      _activities.Add(activity);

      // The first activity has no predecessor, so no link is added for it.
      if (lastActivity == null) return;

      // Whatever GetLink returns is stored as it is, which keeps link i as the link between
      // activity i and activity i+1.
      _links.Add(_runbook.GetLink(lastActivity, activity));
    }

    /// <summary>
    /// Checks whether this path contains the specified activity.
    /// </summary>
    /// <param name="activity">The activity.</param>
    /// <returns>True if the path contains the activity; otherwise, false.</returns>
    /// <exception cref="System.ArgumentNullException"><paramref name="activity"/>.</exception>
    public bool Contains(Activity activity)
    {
      Ensure.Any.IsNotNull(activity, nameof(activity));
      // Matches by Id through IdComparer, so a copy of an activity with the same Id counts as
      // contained.
      return _activities.Contains(activity, Activity.IdComparer);
    }

    /// <inheritdoc />
    public override string ToString() => string.Join("->", _activities);
  }
}
