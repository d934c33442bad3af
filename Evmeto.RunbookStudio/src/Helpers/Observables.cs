/*
 * Shared observables that each emit one fixed value to every subscriber and then complete. They
 * serve as constant streams.
 */
using System;
using System.Reactive.Linq;

namespace Evmeto.RunbookStudio.Helpers
{
    internal static class Observables
    {
        public static readonly IObservable<bool> True = Observable.Return(true);
        public static readonly IObservable<bool> False = Observable.Return(false);
        public static readonly IObservable<System.Reactive.Unit> Unit = Observable.Return(System.Reactive.Unit.Default);
    }
}
