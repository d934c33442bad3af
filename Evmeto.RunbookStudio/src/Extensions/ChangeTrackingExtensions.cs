/*
 * Calls AcceptChanges on each item of a sequence in order; a null sequence is rejected before any
 * item is touched.
 */
using System.Collections.Generic;
using System.ComponentModel;
using EnsureThat;

namespace Evmeto.RunbookStudio.Extensions;

public static class ChangeTrackingExtensions
{
    public static void AcceptChanges(this IEnumerable<IChangeTracking> items)
    {
        EnsureArg.IsNotNull(items, nameof(items));

        foreach (var item in items)
        {
            item.AcceptChanges();
        }
    }
}
