using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Common.Extensions
{
    /// <summary>
    /// Rx operators the view models share: main-thread delivery, a typing throttle, null and
    /// flag filters, and the Select* projections to bool that feed command canExecute
    /// observables. The Rx operators underneath reject null arguments.
    /// </summary>
    public static class ReactiveExtensions
    {
        /// <summary>
        /// How long input has to settle before a throttled value is passed on.
        /// </summary>
        private static readonly TimeSpan UserInputDelay = TimeSpan.FromMilliseconds(250);

        public static IObservable<T> ObserveOnMainThread<T>(this IObservable<T> source)
        {
            return source.ObserveOn(RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Passes a value on only after 250 ms without a newer one, on the main thread scheduler,
        /// so a burst of keystrokes or drag moves yields its last value once.
        /// </summary>
        public static IObservable<T> ThrottleUserInput<T>(this IObservable<T> source)
        {
            return source.Throttle(UserInputDelay, RxApp.MainThreadScheduler);
        }

        public static IObservable<bool> SelectNotNull<T>(this IObservable<T> source)
        {
            return source.Select(x => x != null);
        }

        public static IObservable<bool> SelectNotNullOrEmpty(this IObservable<string> source)
        {
            return source.Select(x => !string.IsNullOrEmpty(x));
        }

        public static IObservable<bool> SelectNotZero(this IObservable<int> source)
        {
            return source.Select(x => x != 0);
        }

        public static IObservable<bool> SelectInverse(this IObservable<bool> source)
        {
            return source.Select(x => !x);
        }

        public static IObservable<T> WhereNull<T>(this IObservable<T> source)
        {
            return source.Where(x => x == null);
        }

        public static IObservable<string> WhereNotNullOrEmpty(this IObservable<string> source)
        {
            return source.Where(x => !string.IsNullOrEmpty(x));
        }

        public static IObservable<bool> WhereTrue(this IObservable<bool> source)
        {
            return source.Where(x => x);
        }

        public static IObservable<bool> WhereFalse(this IObservable<bool> source)
        {
            return source.Where(x => !x);
        }

        /// <summary>
        /// Runs the source again each time it completes, after waiting the delay on the
        /// scheduler, so passes never overlap. An error ends the loop; disposing the
        /// subscription stops it.
        /// </summary>
        public static IObservable<T> RepeatAfterDelay<T>(this IObservable<T> source, TimeSpan delay, IScheduler scheduler)
        {
            var pause = Observable.Timer(delay, scheduler).IgnoreElements().Select(_ => default(T));
            return source.Concat(pause).Repeat();
        }

        /// <summary>
        /// Delivers an error of the source on the given scheduler, so a Catch placed after it
        /// handles the error there (e.g. on the UI thread).
        /// </summary>
        public static IObservable<T> CatchOn<T>(this IObservable<T> source, IScheduler scheduler)
        {
            return source.Catch<T, Exception>(ex => Observable.Throw<T>(ex, scheduler));
        }
    }
}
