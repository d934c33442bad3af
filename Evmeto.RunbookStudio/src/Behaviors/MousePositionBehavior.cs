/*
 * Tracks the mouse over a XamDiagram and exposes its location as a bindable Position. The position
 * is in the diagram's world coordinates rather than in viewport pixels.
 */
using Infragistics.Controls.Charts;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Evmeto.RunbookStudio.Behaviors
{
    public class MousePositionBehavior : Behavior<XamDiagram>
    {
        /// <summary>
        /// Defaults to (0,0). After the pointer leaves the diagram, it keeps the last position
        /// reached by a move.
        /// </summary>
        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register("Position", typeof(Point), typeof(MousePositionBehavior), new PropertyMetadata(new Point(default(double), default(double))));

        public Point Position
        {
            get { return (Point)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        protected override void OnAttached()
        {
            AssociatedObject.MouseMove += AssociatedObjectOnMouseMove;
        }

        private void AssociatedObjectOnMouseMove(object sender, MouseEventArgs mouseEventArgs)
        {
            // The point is first taken relative to the diagram itself, then mapped into diagram
            // world coordinates with ViewportToWorld.
            var viewportPosition = mouseEventArgs.GetPosition(AssociatedObject);
            Position = AssociatedObject.ViewportToWorld(viewportPosition);
        }

        protected override void OnDetaching()
        {
            AssociatedObject.MouseMove -= AssociatedObjectOnMouseMove;
        }
    }
}
