/*
 * Mirrors the rendered size of the attached FrameworkElement into ObservedHeight and ObservedWidth
 * each time its SizeChanged event fires.
 */
using System.Windows;
using System.Windows.Interactivity;

namespace Evmeto.RunbookStudio.Behaviors
{
    public class ObservedSizeBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Registered as attached properties but set on the behavior instance, so bindings must
        /// target the behavior rather than the element. Both read 0 until the first SizeChanged.
        /// </summary>
        public static readonly DependencyProperty ObservedHeightProperty = DependencyProperty.RegisterAttached("ObservedHeight", typeof (double), typeof (ObservedSizeBehavior), new UIPropertyMetadata());
        public static readonly DependencyProperty ObservedWidthProperty = DependencyProperty.RegisterAttached("ObservedWidth", typeof (double), typeof (ObservedSizeBehavior), new UIPropertyMetadata());

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.SizeChanged += AssociatedObjectOnSizeChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.SizeChanged -= AssociatedObjectOnSizeChanged;
        }

        private void AssociatedObjectOnSizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
        {
            // Height and width come from NewSize, the element's size after the change.
            SetValue(ObservedHeightProperty, sizeChangedEventArgs.NewSize.Height);
            SetValue(ObservedWidthProperty, sizeChangedEventArgs.NewSize.Width);
        }
    }
}
