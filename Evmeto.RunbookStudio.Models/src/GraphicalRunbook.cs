/*
 * Holds a graphical runbook as four lists it owns (activities, links between activities, output
 * types and parameters) and answers graph queries over them. Links name their parent and child by
 * activity Id, so the queries for children, parents, ancestors, paths, roots, leaves and cycles
 * resolve those Ids back to activities. The AddOrUpdate overloads set the element's Runbook to
 * this instance, then replace the element with the same Id (ignoring case) or append it. Replacing
 * an activity, link or parameter, or removing a link or parameter, rewrites the data sources held
 * in activity parameters, so they follow a rename or are cleared once they no longer resolve.
 */
namespace Evmeto.RunbookStudio.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Common.Extensions;
    using EnsureThat;
    using Newtonsoft.Json;

    public sealed class GraphicalRunbook : RunbookBase, IGraphicalRunbook
    {
        /// <summary>
        /// These lists are exposed as IEnumerable through Activities, Links, OutputTypes and
        /// Parameters; the AddOrUpdate and Remove methods below change them and keep the Runbook
        /// back-reference and dependent data sources updated.
        /// </summary>
        private readonly List<Activity> _activities = new List<Activity>();
        private readonly List<ActivityLink> _links = new List<ActivityLink>();
        private readonly List<RunbookOutput> _outputTypes = new List<RunbookOutput>();
        private readonly List<RunbookParameter> _parameters = new List<RunbookParameter>();

        public double SchemaVersion { get; set; } = 1;

        /// <summary>
        /// Json.NET builds the runbook through this constructor; whatever the serialized data
        /// holds, the type starts as GraphPowerShell.
        /// </summary>
        [JsonConstructor]
        public GraphicalRunbook(string id = null) : base(id)
        {
            RunbookType = RunbookType.GraphPowerShell;
        }

        public GraphicalRunbook(GraphicalRunbook other) : base(other)
        {
            // Activity.Copy returns a RunbookElement, so Cast is needed; Cast throws
            // InvalidCastException if a copy is not an Activity. Links, parameters and outputs are
            // copied through their own copy constructors.
            _activities.AddRange(other.Activities.Select(x => x.Copy()).Cast<Activity>());
            _links.AddRange(other.Links.Select(x => new ActivityLink(x)));
            _parameters.AddRange(other.Parameters.Select(x => new RunbookParameter(x)));
            _outputTypes.AddRange(other.OutputTypes.Select(x => new RunbookOutput(x)));

            // The copies belong to this runbook, as AddOrUpdate would attach them.
            _activities.ForEach(x => x.Runbook = this);
            _links.ForEach(x => x.Runbook = this);
            _parameters.ForEach(x => x.Runbook = this);
            _outputTypes.ForEach(x => x.Runbook = this);
        }

        /// <summary>
        /// Visits activities in list order, which is insertion order except that a replaced
        /// activity keeps its old slot; links, parameters and outputs are not visited.
        /// </summary>
        public void Accept(IActivityVisitor visitor)
        {
            foreach (var activity in Activities)
            {
                activity.Accept(visitor);
            }
        }

        public IEnumerable<Activity> Activities => _activities;

        /// <summary>
        /// On replace, the old name is read before the slot is overwritten, so
        /// UpdateActivityOutputDataSources can point references at the new name. Example: replacing
        /// an activity named "Get VM" with one named "List VMs" under the same Id changes every
        /// ActivityOutputDataSource naming "get vm" (any case) to "List VMs". Adding a new activity
        /// renames nothing.
        /// </summary>
        public void AddOrUpdate(Activity activity)
        {
            Ensure.Any.IsNotNull(activity);
            activity.Runbook = this;
            var index = _activities.FindIndex(x => x.Id.Equals(activity.Id, StringComparison.OrdinalIgnoreCase));
            if (index == -1)
            {
                _activities.Add(activity);
            }
            else
            {
                var originalName = _activities[index].Name;
                _activities[index] = activity;
                UpdateActivityOutputDataSources(originalName, activity.Name);
            }
        }

        /// <summary>
        /// Both activities are added or replaced before the link is built, so the link's Ids
        /// resolve through GetActivity. The link then goes through AddOrUpdate(ActivityLink), which
        /// appends it unless an existing link has its Id.
        /// </summary>
        public void AddSequenceLink(Activity parent, Activity child)
        {
            AddOrUpdate(parent);
            AddOrUpdate(child);

            var link = new ActivityLink
            {
                ParentActivity = Ensure.Any.IsNotNull(parent).Id,
                ChildActivity = Ensure.Any.IsNotNull(child).Id,
                LinkType = LinkType.Sequence
            };

            AddOrUpdate(link);
        }

        /// <summary>
        /// Same steps as AddSequenceLink, but the link is marked as a pipeline link.
        /// </summary>
        public void AddPipelineLink(Activity parent, Activity child)
        {
            AddOrUpdate(parent);
            AddOrUpdate(child);

            var link = new ActivityLink
            {
                ParentActivity = Ensure.Any.IsNotNull(parent).Id,
                ChildActivity = Ensure.Any.IsNotNull(child).Id,
                LinkType = LinkType.Pipeline
            };

            AddOrUpdate(link);
        }

        /// <summary>
        /// Only a replacement triggers the data source check. Appending a link can only add
        /// ancestors, so no existing reference to an ancestor's output can become invalid. A
        /// replacement may re-point a link, so references whose activity is no longer an ancestor
        /// are cleared.
        /// </summary>
        public void AddOrUpdate(ActivityLink link)
        {
            Ensure.Any.IsNotNull(link);
            link.Runbook = this;
            var index = _links.FindIndex(x => x.Id.Equals(link.Id, StringComparison.OrdinalIgnoreCase));
            if (index == -1)
            {
                _links.Add(link);
            }
            else
            {
                _links[index] = link;
                UpdateActivityOutputDataSources();
            }
        }

        /// <summary>
        /// No parameter or filter refers to outputs by name, so a replacement needs no follow-up.
        /// </summary>
        public void AddOrUpdate(RunbookOutput value)
        {
            Ensure.Any.IsNotNull(value);
            value.Runbook = this;
            var index = _outputTypes.FindIndex(x => x.Id.Equals(value.Id, StringComparison.OrdinalIgnoreCase));
            if (index == -1)
            {
                _outputTypes.Add(value);
            }
            else
            {
                _outputTypes[index] = value;
            }
        }

        /// <summary>
        /// A replacement renames RunbookParameterDataSource references from the old name to the new
        /// one. That match uses CurrentCulture and is case-sensitive, unlike GetParameter.
        /// </summary>
        public void AddOrUpdate(RunbookParameter parameter)
        {
            Ensure.Any.IsNotNull(parameter);
            parameter.Runbook = this;
            var index = _parameters.FindIndex(x => x.Id.Equals(parameter.Id, StringComparison.OrdinalIgnoreCase));
            if (index == -1)
            {
                _parameters.Add(parameter);
            }
            else
            {
                var originalName = _parameters[index].Name;
                _parameters[index] = parameter;
                UpdateRunbookParameterDataSources(originalName, parameter.Name);
            }
        }

        /// <summary>
        /// Matches names with ordinal, case-sensitive comparison and returns the first match, or
        /// null if no activity has that name.
        /// </summary>
        public Activity FindActivityByName(string name)
        {
            Ensure.String.IsNotNullOrEmpty(name);
            return Activities.FirstOrDefault(x => x.Name.Equals(name, StringComparison.Ordinal));
        }

        /// <summary>
        /// Finds all paths from the <paramref name="ancestor"/> to the <paramref name="descendant"/>
        /// </summary>
        public IEnumerable<RunbookPath> FindAllPaths(Activity ancestor, Activity descendant)
        {
            // The method is an iterator, so these checks run only when enumeration starts, not at
            // the call.
            EnsureThat.Ensure.Any.IsNotNull(ancestor);
            EnsureThat.Ensure.Any.IsNotNull(descendant);

            // Breadth-first search over partial paths. Each dequeued path is extended by every
            // child not already on it, so every yielded path is simple and the search ends even
            // when the graph has cycles; shorter paths come out first. Example: with links A→B,
            // B→C and A→C, the paths from A to C are yielded as A,C and then A,B,C.
            var paths = new Queue<RunbookPath>();
            var path = new RunbookPath(this);

            path.Add(ancestor);
            paths.Enqueue(path);

            while (paths.Any())
            {
                path = paths.Dequeue();

                var next = path.Last;
                // A path that reaches the descendant is yielded and not extended further, so no
                // path passes through the descendant. If ancestor and descendant have the same Id,
                // the single-activity path is the only result.
                if (Activity.IdComparer.Equals(next, descendant))
                {
                    yield return path;
                }
                else
                {
                    foreach (var child in GetChildren(next).Where(x => !path.Contains(x)))
                    {
                        var newPath = new RunbookPath(path);
                        newPath.Add(child);
                        paths.Enqueue(newPath);
                    }
                }
            }
        }

        /// <summary>
        /// Breadth-first walk up through GetParents. The Id-keyed dictionary stops the walk from
        /// revisiting an activity, so cycles end. The check against activity keeps the start
        /// activity out of the result when a cycle leads back to it.
        /// </summary>
        public IEnumerable<Activity> FindAncestors(Activity activity)
        {
            var ancestors = new Dictionary<string, Activity>();
            var searching = new Queue<Activity>();

            searching.Enqueue(activity);
            while (searching.Any())
            {
                var child = searching.Dequeue();
                foreach (var parent in GetParents(child))
                {
                    if (parent != activity && !ancestors.ContainsKey(parent.Id))
                    {
                        ancestors.Add(parent.Id, parent);
                        searching.Enqueue(parent);
                    }
                }
            }

            return ancestors.Values;
        }

        /// <summary>
        /// Breadth-first walk down through GetChildren, with revisits stopped by Id. Unlike
        /// FindAncestors, nothing excludes the start activity, so in a cycle A→B→A the descendants
        /// of A are B and A itself.
        /// </summary>
        public IEnumerable<Activity> FindDescendants(Activity activity)
        {
            var descendants = new Dictionary<string, Activity>();
            var searching = new Queue<Activity>();

            searching.Enqueue(activity);
            while (searching.Any())
            {
                var parent = searching.Dequeue();
                foreach (var child in GetChildren(parent))
                {
                    if (!descendants.ContainsKey(child.Id))
                    {
                        descendants.Add(child.Id, child);
                        searching.Enqueue(child);
                    }
                }
            }

            return descendants.Values;
        }

        /// <summary>
        /// Case-insensitive Id match that returns null when no activity has that Id.
        /// </summary>
        public Activity GetActivity(string id)
        {
            Ensure.String.IsNotNullOrEmpty(id);
            return Activities.FirstOrDefault(x => x.Id.Equals(id, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns links in either direction, comparing Ids without regard to case; the result is
        /// evaluated lazily over the live list.
        /// </summary>
        public IEnumerable<ActivityLink> GetAllLinks(Activity activity)
        {
            Ensure.Any.IsNotNull(activity);
            return Links.Where(x => activity.Id.Equals(x.ParentActivity, StringComparison.OrdinalIgnoreCase) || activity.Id.Equals(x.ChildActivity, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Evaluated lazily. Links with no child Id are skipped. A child Id that matches no
        /// activity comes through as null here, whereas GetParents drops a parent Id that matches
        /// nothing.
        /// </summary>
        public IEnumerable<Activity> GetChildren(Activity parent)
        {
            Ensure.Any.IsNotNull(parent);
            return _links.Where(link => parent.Id.Equals(link.ParentActivity, StringComparison.OrdinalIgnoreCase))
                         .Where(link => link.ChildActivity.IsNotNullOrEmpty())
                         .Select(link => GetActivity(link.ChildActivity));
        }

        /// <summary>
        /// Compares Ids with ==, which is ordinal and case-sensitive, unlike GetParents. A null
        /// activity throws only once the result is enumerated.
        /// </summary>
        public IEnumerable<ActivityLink> GetIncomingLinks(Activity activity)
        {
            return Links.Where(x => x.ChildActivity == activity.Id);
        }

        /// <summary>
        /// An activity is a leaf when it is the parent of no link. Example: with links A→B and B→C,
        /// only C is returned. Ids are compared case-sensitively here.
        /// </summary>
        public IEnumerable<Activity> GetLeafActivities()
        {
            List<string> parentNodes = Links.Select(x => x.ParentActivity)
                                            .Distinct()
                                            .ToList();

            return Activities.Where(x => !parentNodes.Contains(x.Id));
        }

        /// <summary>
        /// Returns the first link between the two activities, whatever its link type, or null if
        /// there is none.
        /// </summary>
        public ActivityLink GetLink(Activity parent, Activity child)
        {
            Ensure.Any.IsNotNull(parent);
            Ensure.Any.IsNotNull(child);

            return GetLink(parent.Id, child.Id);
        }

        public ActivityLink GetLink(string parentId, string childId)
        {
            Ensure.String.IsNotNullOrEmpty(parentId);
            Ensure.String.IsNotNullOrEmpty(childId);

            return Links.FirstOrDefault(x => parentId.Equals(x.ParentActivity, StringComparison.OrdinalIgnoreCase) &&
                                             childId.Equals(x.ChildActivity, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Uses the same case-sensitive == comparison as GetIncomingLinks.
        /// </summary>
        public IEnumerable<ActivityLink> GetOutgoingLinks(Activity activity)
        {
            return Links.Where(x => x.ParentActivity == activity.Id);
        }

        /// <summary>
        /// Case-insensitive name match that returns null when no parameter has that name.
        /// </summary>
        public RunbookParameter GetParameter(string name)
        {
            Ensure.String.IsNotNullOrEmpty(name);
            return Parameters.FirstOrDefault(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Iterator: a link with a null child Id is skipped by the ?. check, and a parent Id that
        /// resolves to no activity is dropped rather than returned as null.
        /// </summary>
        public IEnumerable<Activity> GetParents(Activity child)
        {
            var parents = Links.Where(x => x.ChildActivity?.Equals(child.Id, StringComparison.OrdinalIgnoreCase) == true);
            foreach (var link in parents)
            {
                Activity parent = GetActivity(link.ParentActivity);
                if (parent != null)
                {
                    yield return parent;
                }
            }
        }

        /// <summary>
        /// A root is an activity that is the child of no link, compared case-sensitively.
        /// IsRootActivity instead goes through GetParents, which ignores case and ignores links
        /// whose parent activity is missing, so the two can disagree.
        /// </summary>
        public IEnumerable<Activity> GetRootActivities()
        {
            return _activities.Where(activity => Links.All(x => x.ChildActivity != activity.Id));
        }

        /// <summary>
        /// Depth-first search that uses three sets: unvisited, searching (the activities on the
        /// current recursion stack) and completed. A child found in searching is a back edge and so
        /// a cycle. Completed children are skipped because they were fully explored without finding
        /// one. ToDictionary throws if two activities share an exact Id.
        /// </summary>
        public bool IsCyclical()
        {
            var unvisited = Activities.ToDictionary(x => x.Id, x => x);
            var searching = new Dictionary<string, Activity>();
            var completed = new HashSet<string>();

            bool Search(Activity activity)
            {
                unvisited.Remove(activity.Id);
                searching.Add(activity.Id, activity);

                // Example: for links A→B, B→C and C→A, Search(A) descends to B and then C. C's
                // child A is still in searching, so the method returns true. Recursion depth grows
                // with the longest chain of links.
                foreach (var child in GetChildren(activity))
                {
                    if (!completed.Contains(child.Id))
                    {
                        if (searching.ContainsKey(child.Id))
                        {
                            // Circular link found
                            return true;
                        }

                        if (Search(child))
                        {
                            return true;
                        }
                    }
                }

                searching.Remove(activity.Id);
                completed.Add(activity.Id);
                return false;
            }

            // Search removes every activity it reaches from unvisited, so this loop seeds a new
            // search only in parts of the graph not reached yet, which covers disconnected groups.
            while (unvisited.Any())
            {
                var seed = unvisited.First().Value;

                if (Search(seed))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// An activity is an error handler when any link into it, matched case-insensitively,
        /// carries the Error stream type.
        /// </summary>
        public bool IsErrorHandler(Activity activity)
        {
            Ensure.Any.IsNotNull(activity);
            return Links.Where(link => link.ChildActivity?.Equals(activity.Id, StringComparison.OrdinalIgnoreCase) == true).Any(link => link.LinkStreamType == LinkStreamType.Error);
        }

        /// <summary>
        /// Any stops at the first qualifying path, so the breadth-first search ends early once a
        /// pipeline path is found.
        /// </summary>
        public bool HasPipelineFrom(Activity ancestor, Activity descendant)
        {
            return FindAllPaths(ancestor, descendant).Any(x => x.IsPipeline);
        }

        public bool IsRootActivity(Activity activity)
        {
            Ensure.Any.IsNotNull(activity);
            return !GetParents(activity).Any();
        }

        public bool HasSequenceFrom(Activity ancestor, Activity descendant)
        {
            return FindAllPaths(ancestor, descendant).Any(x => x.IsSequence);
        }

        /// <summary>
        /// The checks run in order: both ends must be set, the ends must differ, no other link may
        /// join the same parent and child, and both activities must be enabled. Ids are compared
        /// case-sensitively throughout.
        /// </summary>
        public bool IsValidLink(ActivityLink link)
        {
            Ensure.Any.IsNotNull(link);

            if (link.ParentActivity == null || link.ChildActivity == null)
            {
                // Disconnected parent or child is not valid
                return false;
            }

            if (link.ParentActivity == link.ChildActivity)
            {
                // Link to self is not valid
                return false;
            }

            var existingLink = Links.FirstOrDefault(x => (x.ChildActivity == link.ChildActivity) && (x.ParentActivity == link.ParentActivity));
            // A link that is already in Links finds itself here and passes, so an existing link
            // can be checked again. Any other link between the same pair is rejected, whatever its
            // link type.
            if (existingLink != null && existingLink != link)
            {
                // Cannot add multiple links of the same type
                return false;
            }

            // Both Ids must resolve through GetActivity; an Id that matches no activity makes this
            // line throw NullReferenceException.
            if (!GetActivity(link.ParentActivity).IsEnabled ||
                !GetActivity(link.ChildActivity).IsEnabled)
            {
                return false;
            }

            return true;
        }

        public IEnumerable<ActivityLink> Links => _links;
        public IEnumerable<RunbookOutput> OutputTypes => _outputTypes;
        public IEnumerable<RunbookParameter> Parameters => _parameters;

        /// <summary>
        /// Removes the link by the list's equality and then clears every activity output reference
        /// whose named activity is no longer an ancestor. Example: with A→B and a parameter of B
        /// that reads A's output, removing the link blanks that reference's ActivityName and Path.
        /// </summary>
        public void Remove(ActivityLink link)
        {
            if (link == null)
            {
                throw new ArgumentNullException(nameof(link));
            }

            _links.Remove(link);
            UpdateActivityOutputDataSources();
        }

        /// <summary>
        /// Only the activity is removed. Links that name its Id and data sources that name it stay
        /// as they are.
        /// </summary>
        public void RemoveActivity(Activity activity)
        {
            if (activity == null)
            {
                throw new ArgumentNullException(nameof(activity));
            }

            _activities.Remove(activity);
        }

        /// <summary>
        /// Removal goes through List.Remove, so a null or absent output just returns false and
        /// changes nothing.
        /// </summary>
        public void RemoveOutput(RunbookOutput output)
        {
            _outputTypes.Remove(output);
        }

        /// <summary>
        /// After the removal, every parameter or filter reference whose name matches no remaining
        /// parameter is set to an empty name.
        /// </summary>
        public void RemoveParameter(RunbookParameter parameter)
        {
            _parameters.Remove(parameter);
            UpdateRunbookParameterDataSources();
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Renames references held in parameter values of ParameterizedActivity and, for
        /// SmartActivity, in filter data sources too. The match is case-sensitive under
        /// CurrentCulture, so a reference spelled with different case than oldName is left alone.
        /// </summary>
        public void UpdateRunbookParameterDataSources(string oldName, string newName)
        {
            foreach (var activity in Activities.OfType<ParameterizedActivity>())
            {
                foreach (var ds in activity.Parameters)
                {
                    if (ds.Value is RunbookParameterDataSource runbookParameterDataSource &&
                        runbookParameterDataSource.ParameterName.Equals(oldName, StringComparison.CurrentCulture))
                    {
                        runbookParameterDataSource.ParameterName = newName;
                    }
                }

                if (activity is SmartActivity smartActivity)
                {
                    foreach (var filter in smartActivity.Filters)
                    {
                        if (filter.DataSource is RunbookParameterDataSource runbookParameterDataSource &&
                            runbookParameterDataSource.ParameterName.Equals(oldName, StringComparison.CurrentCulture))
                        {
                            runbookParameterDataSource.ParameterName = newName;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets to empty every parameter or filter reference whose name matches no current runbook
        /// parameter, ignoring case. The rename overload above matches case-sensitively, so the two
        /// use different rules.
        /// </summary>
        public void UpdateRunbookParameterDataSources()
        {
            foreach (var activity in Activities)
            {
                if (activity is ParameterizedActivity pActivity)
                {
                    foreach (var parameter in pActivity.Parameters.ToList())
                    {
                        if (parameter.Value is RunbookParameterDataSource runbookParameterDataSource)
                        {
                            if (!Parameters.Any(x => x.Name.EqualsIgnoreCase(runbookParameterDataSource.ParameterName)))
                            {
                                runbookParameterDataSource.ParameterName = string.Empty;
                            }
                        }
                    }
                }

                if (activity is SmartActivity smartActivity)
                {
                    foreach (var filter in smartActivity.Filters)
                    {
                        if (filter.DataSource is RunbookParameterDataSource filterDataSource &&
                            !Parameters.Any(x => x.Name.EqualsIgnoreCase(filterDataSource.ParameterName)))
                        {
                            filterDataSource.ParameterName = string.Empty;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Renames activity output references in parameter values only, matching oldName without
        /// regard to case; SmartActivity filters are not visited here.
        /// </summary>
        private void UpdateActivityOutputDataSources(string oldName, string newName)
        {
            foreach (var activity in Activities)
            {
                if (activity is ParameterizedActivity pActivity)
                {
                    foreach (var parameter in pActivity.Parameters.ToList())
                    {
                        if (parameter.Value is ActivityOutputDataSource activityOutputDataSource)
                        {
                            if (activityOutputDataSource.ActivityName.EqualsIgnoreCase(oldName))
                            {
                                activityOutputDataSource.ActivityName = newName;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The ancestors of the owning activity are recomputed for each such parameter. A reference
        /// is kept only if some ancestor's name matches it ignoring case; otherwise both
        /// ActivityName and Path are blanked, so the parameter no longer points at part of another
        /// activity's output.
        /// </summary>
        private void UpdateActivityOutputDataSources()
        {
            foreach (var activity in Activities)
            {
                if (activity is ParameterizedActivity pActivity)
                {
                    foreach (var parameter in pActivity.Parameters.ToList())
                    {
                        if (parameter.Value is ActivityOutputDataSource activityOutputDataSource)
                        {
                            var ancestors = FindAncestors(pActivity).ToList();
                            if (!ancestors.Any(x => x.Name.EqualsIgnoreCase(activityOutputDataSource.ActivityName)))
                            {
                                activityOutputDataSource.ActivityName = string.Empty;
                                activityOutputDataSource.Path = string.Empty;
                            }
                        }
                    }
                }
            }
        }
    }
}
