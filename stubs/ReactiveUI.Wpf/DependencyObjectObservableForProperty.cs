// Stand-in for ReactiveUI.Wpf's observation of dependency properties (not served by any registry here): WhenAny,
// WhenAnyValue and the views' Bind/OneWayBind see a DependencyObject's property X change when its type declares
// the static field XProperty, signalled through DependencyPropertyDescriptor. Other members fall back to
// ReactiveUI's own observers.
using System;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows;
using Expression = System.Linq.Expressions.Expression;

namespace ReactiveUI.Wpf
{
    internal sealed class DependencyObjectObservableForProperty : ICreatesObservableForProperty
    {
        /// <summary>Above ReactiveUI's fallback (POCO, 1), below its INotifyPropertyChanged observer (5).</summary>
        public int GetAffinityForObject(Type type, string propertyName, bool beforeChanged = false) =>
            typeof(DependencyObject).IsAssignableFrom(type) && FindProperty(type, propertyName) != null ? 4 : 0;

        public IObservable<IObservedChange<object, object>> GetNotificationForProperty(
            object sender, Expression expression, string propertyName, bool beforeChanged = false, bool suppressWarnings = false)
        {
            // WPF signals a dependency property only after it has changed.
            if (beforeChanged)
                return Observable.Never<IObservedChange<object, object>>();

            DependencyObject element = (DependencyObject)sender;
            DependencyProperty property = FindProperty(sender.GetType(), propertyName);
            DependencyPropertyDescriptor descriptor = DependencyPropertyDescriptor.FromProperty(property, sender.GetType());

            return Observable.Create<IObservedChange<object, object>>(observer =>
            {
                EventHandler handler = (s, e) =>
                    observer.OnNext(new ObservedChange<object, object>(sender, expression, element.GetValue(property)));
                descriptor.AddValueChanged(sender, handler);
                return () => descriptor.RemoveValueChanged(sender, handler);
            });
        }

        private static DependencyProperty FindProperty(Type type, string propertyName) =>
            type.GetField(propertyName + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                ?.GetValue(null) as DependencyProperty;
    }
}
