using System;
using System.Collections.Generic;
using System.Linq;
using DynamicData;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Exceptions;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Extensions;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Helpers
{
    public sealed class CopyPasteHelper : ReactiveObject, IDisposable
    {
        private readonly Dictionary<string, string> _activityMap = new Dictionary<string, string>();

        private readonly SourceList<RunbookElement> _elements = new SourceList<RunbookElement>();

        public CopyPasteHelper()
        {
            Elements = _elements.AsObservableList();
        }

        public IObservableList<RunbookElement> Elements { get; }

        public void Copy(params RunbookElement[] runbookElements)
        {
            Copy(runbookElements.AsEnumerable());
        }


        public void Copy(IEnumerable<RunbookElement> runbookElements)
        {
            // Copy replaces the clipboard contents. It does not add to them.
            _elements.Clear();
            _elements.AddRange(runbookElements);
        }

        /// <summary>
        /// Pastes actvities and links to the destination graphical runbook, 
        /// including updating the relevant inputs to the now pasted activities
        /// </summary>
        /// <param name="runbook">Destination runbook</param>
        /// <param name="view">Current runbook view, for the last drop position</param>
        public IEnumerable<RunbookElement> Paste(IGraphicalRunbook runbook, IGraphicalRunbookView view)
        {
            EnsureArg.IsNotNull(runbook, nameof(runbook));
            EnsureArg.IsNotNull(view, nameof(view));

            // Clears the map so Ids from an earlier paste cannot resolve links in this one.
            _activityMap.Clear();

            // Do two passes - paste activities, then links
            // That way, we can be sure that all links can be resolved
            var pastedActivities = PasteActivitiesTo(runbook, view).ToList();
            // ToList runs the lazy pass right away. Links can only be resolved after every pasted
            // activity has recorded its new Id in _activityMap.
            var pastedLinks = PasteLinksTo(runbook).ToList();

            // Update activity inputs
            UpdateActivities(runbook, pastedActivities);

            // Both lists are already built, so enumerating the result again does not paste again.
            return pastedActivities.Cast<RunbookElement>().Concat(pastedLinks);
        }

        public void Dispose()
        {
            _elements.Dispose();
        }

        private IEnumerable<Activity> PasteActivitiesTo(IGraphicalRunbook destination, IGraphicalRunbookView view)
        {
            view.GetDropPosition();

            // Get activities from the clipboard
            var activities = _elements.Items.OfType<Activity>().ToList();

            // Activities without a Position are left out of the minimum. If none have one, the
            // offset is 0.
            var minX = activities.Min(activity => activity.Position?.X) ?? 0;
            var minY = activities.Min(activity => activity.Position?.Y) ?? 0;

            // Get the point we're pasting at
            var dropPoint = view.GetDropPosition();

            // Adjust position of activities based on where the drop point is
            foreach (var activity in activities)
            {
                // Want to keep the Id for the links, but need to replace the activity id
                // for all the linked activities in the parameters
                var retVal = (Activity)activity.Copy();
                retVal.Id = Guid.NewGuid().ToString();
                // Each activity is added to the destination before the next name is chosen. So two
                // copied activities with the same name still get distinct names.
                retVal.Name = SelectUniqueName(destination, activity.Name);

                // An activity without a Position is treated as being at (0,0).
                var position = retVal.Position ?? new System.Windows.Point();
                // Moves the group so its top-left corner lands on the drop point and keeps the
                // spacing between activities. Example: activities at (100,50) and (160,80) dropped
                // at (10,20) end up at (10,20) and (70,50).
                var x = dropPoint.X + position.X - minX;
                var y = dropPoint.Y + position.Y - minY;
                retVal.Position = new System.Windows.Point(x, y);

                // Maps the clipboard Id to the pasted Id. PasteLinkTo uses this map to reconnect
                // links to the pasted copies.
                _activityMap[activity.Id] = retVal.Id;

                destination.AddOrUpdate(retVal);

                yield return retVal;
            }
        }

        private IEnumerable<ActivityLink> PasteLinksTo(IGraphicalRunbook destination)
        {
            foreach (var link in _elements.Items.OfType<ActivityLink>())
            {
                yield return PasteLinkTo(destination, link);
            }
        }

        private ActivityLink PasteLinkTo(IGraphicalRunbook destination, ActivityLink link)
        {
            // A link is pasted only if both of its ends were copied. If this throws, the
            // activities and any earlier links are already in the destination.
            if (!_activityMap.TryGetValue(link.ParentActivity, out var parent))
            {
                throw new RunbookStudioException("Paste failed. Parent activity not found.");
            }

            if (!_activityMap.TryGetValue(link.ChildActivity, out var child))
            {
                throw new RunbookStudioException("Paste failed. Child activity not found.");
            }

            var newLink = new ActivityLink(link)
            {
                Id = Guid.NewGuid().ToString(),
                ParentActivity = parent,
                ChildActivity = child
            };

            destination.AddOrUpdate(newLink);
            return newLink;
        }

        private static void UpdateActivities(IGraphicalRunbook destination, IEnumerable<Activity> activities)
        {
            // Iterate through all params - encase we need to fix the link
            var parameterizedActivities = activities.Select(x => x).OfType<ParameterizedActivity>();

            foreach (var parameterizedActivity in parameterizedActivities)
            {
                UpdateParamaterizedActivity(destination, parameterizedActivity);
            }
        }

        /// <summary>
        /// Updates any data sources associated with the paramaterized activity
        /// </summary>
        /// <remarks>
        /// When a paste is done, any data sources that have a link to a activity which isn't being pasted
        /// needs to have those links cleared out - to stop very obscure data issues!
        /// </remarks>
        private static void UpdateParamaterizedActivity(IGraphicalRunbook destination, ParameterizedActivity activity)
        {
            // Works on a snapshot because the loop assigns entries in activity.Parameters.
            var parameters = activity.Parameters.ToList();

            foreach (var valuePair in parameters)
            {
                switch (valuePair.Value)
                {
                    case ActivityOutputDataSource outputDataSource:
                        UpdateDataSource(destination, activity, valuePair.Key, outputDataSource);
                        break;

                    case RunbookParameterDataSource parameterDataSource:
                        UpdateDataSource(destination, activity, valuePair.Key, parameterDataSource);
                        break;
                }
            }
        }

        private static void UpdateDataSource(IGraphicalRunbook destination, ParameterizedActivity activity, string key, ActivityOutputDataSource dataSource)
        {
            // Check if the destination runbook contains the same activity and the same name as 
            // the destination activity
            if (!destination.FindAncestors(activity).Any(x => x.Name.Equals(dataSource.ActivityName, StringComparison.Ordinal)))
            {
                // Clear entry from dictionary
                activity.Parameters[key] = new ActivityOutputDataSource();
                return;
            }

            // Create a new input entry in the dictionary
            activity.Parameters[key] = dataSource.Copy();
        }

        private static void UpdateDataSource(IGraphicalRunbook destination, ParameterizedActivity activity, string key, RunbookParameterDataSource dataSource)
        {
            // The reference is kept only if the destination declares a parameter with exactly this
            // name.
            if (!destination.Parameters.Any(x => x.Name.Equals(dataSource.ParameterName, StringComparison.Ordinal)))
            {
                // Clear entry from dictionary
                activity.Parameters[key] = new RunbookParameterDataSource(string.Empty);
                return;
            }
            
            activity.Parameters[key] = dataSource.Copy();
        }

        private static string SelectUniqueName(IGraphicalRunbook runbook, string name)
        {
            var baseName = name;
            var i = 1;
            // Names are compared case-insensitively using the current culture.
            while (runbook.Activities.Any(x => name.Equals(x.Name, StringComparison.CurrentCultureIgnoreCase)))
            {
                // The suffix always goes on the base name. If "Start" and "Start (1)" exist, the
                // result is "Start (2)", never "Start (1) (1)".
                name = $"{baseName} ({i})";
                i++;
            }

            return name;
        }
    }
}
