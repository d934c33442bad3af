using System.Collections.Generic;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// Represents a graphical runbook, with activities connected by links.
    /// </summary>
    public interface IGraphicalRunbook : IRunbook
    {
        /// <summary>
        /// Gets all Activities in the runbook
        /// </summary>
        IEnumerable<Activity> Activities { get; }

        IEnumerable<ActivityLink> Links { get; }

        /// <summary>
        /// The collections are exposed as IEnumerable with no setter; they change only through the
        /// AddOrUpdate and Remove methods.
        /// </summary>
        IEnumerable<RunbookOutput> OutputTypes { get; }

        IEnumerable<RunbookParameter> Parameters { get; }

        /// <summary>
        /// Gets the version of the graphical runbook schema. If the runbook changes the format of its
        /// XML content in a breaking way (e.g. by renaming elements), increment the schema version.
        /// </summary>
        double SchemaVersion { get; }

        void Accept(IActivityVisitor visitor);
        /// <summary>
        /// Each AddOrUpdate overload covers both insert and replace, so callers need no separate
        /// existence check.
        /// </summary>
        void AddOrUpdate(Activity activity);
        void AddOrUpdate(ActivityLink link);
        void AddOrUpdate(RunbookOutput value);
        void AddOrUpdate(RunbookParameter parameter);
        /// <summary>
        /// The ancestor comes first and the descendant second, the same order as HasPipelineFrom
        /// and HasSequenceFrom.
        /// </summary>
        IEnumerable<RunbookPath> FindAllPaths(Activity ancestor, Activity descendant);
        IEnumerable<Activity> FindAncestors(Activity activity);
        IEnumerable<Activity> FindDescendants(Activity activity);
        Activity GetActivity(string id);
        RunbookParameter GetParameter(string name);
        IEnumerable<ActivityLink> GetAllLinks(Activity activity);
        IEnumerable<Activity> GetChildren(Activity parent);

        /// <summary>
        /// Gets links coming INTO the specified activity (my parent links)
        /// </summary>
        IEnumerable<ActivityLink> GetIncomingLinks(Activity activity);

        IEnumerable<Activity> GetLeafActivities();
        /// <summary>
        /// The same link can be looked up by activity objects or by their ids.
        /// </summary>
        ActivityLink GetLink(Activity parent, Activity child);
        ActivityLink GetLink(string parentId, string childId);
        IEnumerable<ActivityLink> GetOutgoingLinks(Activity activity);
        IEnumerable<Activity> GetParents(Activity child);
        IEnumerable<Activity> GetRootActivities();

        bool IsCyclical();

        bool IsErrorHandler(Activity activity);

        /// <summary>
        /// These two checks match the two LinkType values, Pipeline and Sequence.
        /// </summary>
        bool HasPipelineFrom(Activity ancestor, Activity descendant);
        bool IsRootActivity(Activity activity);
        bool HasSequenceFrom(Activity ancestor, Activity descendant);
        bool IsValidLink(ActivityLink link);
        void Remove(ActivityLink link);
        void RemoveActivity(Activity activity);
        void RemoveOutput(RunbookOutput output);
        void RemoveParameter(RunbookParameter parameter);

        Activity FindActivityByName(string name);
    }
}
