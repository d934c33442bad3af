// Stand-in for ReactiveUI's WPF event observables: an element's events as observables, subscribed while observed.
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;

namespace ReactiveUI
{
    /// <summary>
    /// Exposes only MouseLeftButtonDown and Loaded here, whereas ReactiveUI's generated event class
    /// exposes every FrameworkElement event.
    /// </summary>
    public sealed class FrameworkElementEvents
    {
        private readonly FrameworkElement _element;

        public FrameworkElementEvents(FrameworkElement element)
        {
            _element = element ?? throw new ArgumentNullException(nameof(element));
        }

        public IObservable<MouseButtonEventArgs> MouseLeftButtonDown =>
            Observable.FromEvent<MouseButtonEventHandler, MouseButtonEventArgs>(
                h => (sender, e) => h(e), h => _element.MouseLeftButtonDown += h, h => _element.MouseLeftButtonDown -= h);

        public IObservable<RoutedEventArgs> Loaded =>
            Observable.FromEvent<RoutedEventHandler, RoutedEventArgs>(
                h => (sender, e) => h(e), h => _element.Loaded += h, h => _element.Loaded -= h);
    }
}
