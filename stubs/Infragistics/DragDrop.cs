// Stand-in for the Infragistics drag-and-drop framework (Infragistics.DragDrop; not served by any registry here):
// DragSource and DropTarget attached to elements through DragDropManager, and their event args, with only the
// members RunbookStudio uses. Nothing here starts a drag, so the events are declared for RunbookStudio to handle, not raised.
using System;
using System.Windows;

namespace Infragistics.DragDrop
{
    public class DragDropEventArgs : EventArgs
    {
        private readonly Func<IInputElement, Point> _getPosition;

        public DragDropEventArgs(UIElement dragSource, UIElement dropTarget, Func<IInputElement, Point> getPosition = null)
        {
            DragSource = dragSource;
            DropTarget = dropTarget;
            _getPosition = getPosition;
        }

        public UIElement DragSource { get; }

        public UIElement DropTarget { get; }

        /// <summary>The template shown as the cursor while a drop is not allowed here; null: the default.</summary>
        public DataTemplate DropNotAllowedCursorTemplate { get; set; }

        /// <summary>The pointer position relative to the given element.</summary>
        public Point GetPosition(IInputElement relativeTo)
        {
            return _getPosition?.Invoke(relativeTo) ?? default(Point);
        }
    }

    public class DragDropCancelEventArgs : DragDropEventArgs
    {
        public DragDropCancelEventArgs(UIElement dragSource, UIElement dropTarget, Func<IInputElement, Point> getPosition = null)
            : base(dragSource, dropTarget, getPosition)
        {
        }

        public bool Cancel { get; set; }
    }

    public class DragDropStartEventArgs : DragDropCancelEventArgs
    {
        public DragDropStartEventArgs(UIElement dragSource, Func<IInputElement, Point> getPosition = null)
            : base(dragSource, null, getPosition)
        {
        }
    }

    public class DropEventArgs : DragDropEventArgs
    {
        public DropEventArgs(UIElement dragSource, UIElement dropTarget, Func<IInputElement, Point> getPosition = null)
            : base(dragSource, dropTarget, getPosition)
        {
        }
    }

    /// <summary>Makes an element draggable; its events follow the drag.</summary>
    public class DragSource : DependencyObject
    {
        public bool IsDraggable { get; set; }

        public event EventHandler<DragDropCancelEventArgs> DragEnter;

        public event EventHandler<DragDropEventArgs> DragLeave;

        public event EventHandler<DropEventArgs> Drop;
    }

    /// <summary>Marks an element as a place to drop on.</summary>
    public class DropTarget : DependencyObject
    {
        public bool IsDropTarget { get; set; }
    }

    public static class DragDropManager
    {
        public static readonly DependencyProperty DragSourceProperty = DependencyProperty.RegisterAttached(
            "DragSource", typeof(DragSource), typeof(DragDropManager), new PropertyMetadata(null));

        public static readonly DependencyProperty DropTargetProperty = DependencyProperty.RegisterAttached(
            "DropTarget", typeof(DropTarget), typeof(DragDropManager), new PropertyMetadata(null));

        /// <summary>The cursor shown while a move is allowed.</summary>
        public static DataTemplate CurrentMoveCursorTemplate { get; set; }

        public static DragSource GetDragSource(DependencyObject element) => (DragSource)element?.GetValue(DragSourceProperty);

        public static void SetDragSource(DependencyObject element, DragSource value) => element.SetValue(DragSourceProperty, value);

        public static DropTarget GetDropTarget(DependencyObject element) => (DropTarget)element?.GetValue(DropTargetProperty);

        public static void SetDropTarget(DependencyObject element, DropTarget value) => element.SetValue(DropTargetProperty, value);
    }
}
