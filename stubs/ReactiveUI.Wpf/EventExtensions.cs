// Stand-in for ReactiveUI's WPF event observables (element.Events()), which no registry here serves: the events
// that RunbookStudio's views observe.
using System.Windows;

namespace ReactiveUI
{
    public static class EventExtensions
    {
        public static FrameworkElementEvents Events(this FrameworkElement element)
        {
            return new FrameworkElementEvents(element);
        }
    }
}
