// Stand-in for ReactiveUI.Wpf's platform registrations (not served by any registry here). ReactiveUI looks up
// ReactiveUI.Wpf.Registrations by name when it initializes and lets it register what WPF needs: view activation
// for FrameworkElement (WhenActivated in RunbookStudio's views), the observation of dependency properties (the views' Bind
// and WhenAnyValue), the item views of bound lists and the dispatcher as the main thread scheduler.
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Threading;
using Splat;

namespace ReactiveUI.Wpf
{
    public class Registrations : IWantsToRegisterStuff
    {
        public void Register(Action<Func<object>, Type> registerFunction)
        {
            if (registerFunction == null)
                throw new ArgumentNullException(nameof(registerFunction));

            registerFunction(() => new FrameworkElementActivationFetcher(), typeof(IActivationForViewFetcher));
            registerFunction(() => new BooleanToVisibilityTypeConverter(), typeof(IBindingTypeConverter));
            registerFunction(() => new DependencyObjectObservableForProperty(), typeof(ICreatesObservableForProperty));
            registerFunction(() => new AutoDataTemplateBindingHook(), typeof(IPropertyBindingHook));

            if (!ModeDetector.InUnitTestRunner())
                RxApp.MainThreadScheduler = new DispatcherScheduler(Dispatcher.CurrentDispatcher);
        }
    }

    /// <summary>A FrameworkElement view is active while it is loaded.</summary>
    internal sealed class FrameworkElementActivationFetcher : IActivationForViewFetcher
    {
        public int GetAffinityForView(Type view) => typeof(FrameworkElement).IsAssignableFrom(view) ? 10 : 0;

        public IObservable<bool> GetActivationForView(IActivatableView view)
        {
            if (!(view is FrameworkElement element))
                return Observable.Empty<bool>();

            IObservable<bool> loaded = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(
                h => element.Loaded += h, h => element.Loaded -= h).Select(_ => true);
            IObservable<bool> unloaded = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(
                h => element.Unloaded += h, h => element.Unloaded -= h).Select(_ => false);

            return (element.IsLoaded ? loaded.Merge(unloaded).StartWith(true) : loaded.Merge(unloaded))
                .DistinctUntilChanged();
        }
    }
}
