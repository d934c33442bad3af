/*
 * Reactive DynamicData operator that maps a keyed change set into another keyed change set. It
 * keeps one mutable ChangeAwareCache across batches through Scan and emits only the changes
 * captured during each batch.
 */
using System;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Kernel;

namespace Evmeto.RunbookStudio.Extensions
{
    /// <summary>Provides extension methods for working with DynamicData</summary>
    public static class DynamicDataEx
    {
        // Adds a method analogous to Rx11 LINQ APIs that accepts a delegate which can modify a mutable destination object.
        // Avoids object allocations (once the initial collection is created), which can be useful in garbage collected environments.
        public static IObservable<IChangeSet<TDestination, TKey>> TransformWithInlineUpdate<TObject, TKey, TDestination>(
            this IObservable<IChangeSet<TObject, TKey>> source,
            Func<TObject, TDestination> transformFactory,
            Action<TDestination, TObject> updateAction = null)
        {
            // The seed is null, so the cache is created lazily on the first batch, sized to that
            // batch's count, and then reused for every later batch of the same subscription.
            return source.Scan((ChangeAwareCache<TDestination, TKey>)null, (cache, changes) =>
            {
                if (cache == null)
                {
                    cache = new ChangeAwareCache<TDestination, TKey>(changes.Count);
                }

                foreach (Change<TObject, TKey> change in changes)
                {
                    switch (change.Reason)
                    {
                        case ChangeReason.Add:
                            cache.AddOrUpdate(transformFactory(change.Current), change.Key);
                            break;

                        // With an updateAction, the existing destination object is mutated in
                        // place and then refreshed; a key that was never added throws
                        // MissingKeyException, which terminates the stream with an error. Without
                        // an updateAction, updates are dropped and the destination keeps its value
                        // from Add.
                        case ChangeReason.Update:
                            if (updateAction != null)
                            {
                                var existingValue = cache.Lookup(change.Key)
                                    .ValueOrThrow(() => new MissingKeyException($"{change.Key} is not found."));

                                updateAction(existingValue, change.Current);
                                cache.Refresh(change.Key);
                            }

                            break;

                        case ChangeReason.Remove:
                            cache.Remove(change.Key);
                            break;

                        case ChangeReason.Refresh:
                            cache.Refresh(change.Key);
                            break;

                        // Ignored, since the keyed cache has no ordering to move within.
                        case ChangeReason.Moved:
                            break;
                    }
                }

                return cache;
            }).Select(cache => cache.CaptureChanges());
        }
    }
}
