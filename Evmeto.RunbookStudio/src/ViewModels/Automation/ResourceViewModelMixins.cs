/*
 * Extension methods that run one tree operation on each resource view model in a sequence, or fold
 * the sequence into one summary SyncStatus. Every method rejects a null sequence before
 * enumerating it. The sequence is enumerated once per call, so a lazily built query is evaluated
 * at that point.
 */
using System.Collections.Generic;
using System.Linq;
using EnsureThat;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Extensions;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public static class ResourceViewModelMixins
    {
        public static void Collapse(this IEnumerable<IResourceViewModel> resources)
        {
            Ensure.Any.IsNotNull(resources, nameof(resources));

            foreach (var resourceViewModel in resources)
            {
                resourceViewModel.Collapse();
            }
        }

        public static void Expand(this IEnumerable<IResourceViewModel> resources)
        {
            Ensure.Any.IsNotNull(resources, nameof(resources));

            foreach (var resourceViewModel in resources)
            {
                resourceViewModel.Expand();
            }
        }

        public static void MakeAllVisible(this IEnumerable<IResourceViewModel> resources)
        {
            Ensure.Any.IsNotNull(resources, nameof(resources));

            foreach (var resourceViewModel in resources)
            {
                resourceViewModel.MakeAllVisible();
            }
        }

        public static SyncStatus ResourceStatus(this IEnumerable<IResourceViewModel> resources)
        {
            Ensure.Any.IsNotNull(resources, nameof(resources));

            // Grouping by status means each check below looks at each distinct status once rather
            // than at every resource.
            var resourceGroups = resources.GroupBy(x => x.SyncStatus).ToList();
            // Checks run in order of severity and the first match wins: statuses {Synchronized, a
            // conflict, an on-prem change} give UpdateConflict, and an error anywhere overrides
            // both.
            if (resourceGroups.Any(x => x.Key.IsError()))
            {
                return SyncStatus.UploadError;
            }

            if (resourceGroups.Any(x => x.Key.IsConflict()))
            {
                return SyncStatus.UpdateConflict;
            }

            if (resourceGroups.Any(x => x.Key.IsChangedOnPrem()))
            {
                return SyncStatus.ModifiedOnPrem;
            }

            // Reached when no status is an error, conflict or on-prem change, which includes an
            // empty sequence.
            return SyncStatus.Synchronized;
        }
    }
}
