// Stand-in for the Infragistics WPF diagram (XamDiagram, Infragistics.Controls.Charts; not served by any
// registry here): nodes and connections over plain WPF content controls, a world/viewport mapping, and the
// events RunbookStudio's graphical runbook view handles, with only the members RunbookStudio uses.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Infragistics.Controls.Charts
{
    public enum DiagramConnectionType
    {
        Straight,
        Elbow,
        Normal
    }

    public enum DiagramDragInteraction
    {
        Select,
        Scroll
    }

    public enum DiagramConnectionHandleType
    {
        StartNode,
        EndNode
    }

    /// <summary>An item of the diagram; its Content is the data item it shows.</summary>
    public abstract class DiagramItem : ContentControl
    {
        public XamDiagram Diagram { get; internal set; }

        /// <summary>Selecting an item adds it to its diagram's SelectedItems.</summary>
        public bool IsSelected
        {
            get => Diagram?.SelectedItems.Contains(this) == true;
            set
            {
                if (Diagram == null || value == IsSelected)
                    return;
                if (value)
                    Diagram.SelectedItems.Add(this);
                else
                    Diagram.SelectedItems.Remove(this);
            }
        }
    }

    public class DiagramNode : DiagramItem
    {
        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register(
            nameof(Position), typeof(Point), typeof(DiagramNode),
            new FrameworkPropertyMetadata(default(Point), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public Point Position
        {
            get => (Point)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }
    }

    public class DiagramConnection : DiagramItem
    {
        public static readonly DependencyProperty ConnectionTypeProperty = DependencyProperty.Register(
            nameof(ConnectionType), typeof(DiagramConnectionType), typeof(DiagramConnection),
            new FrameworkPropertyMetadata(DiagramConnectionType.Straight, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public DiagramNode StartNode { get; set; }

        public DiagramNode EndNode { get; set; }

        public string StartNodeConnectionPointName { get; set; }

        public string EndNodeConnectionPointName { get; set; }

        public DiagramConnectionType ConnectionType
        {
            get => (DiagramConnectionType)GetValue(ConnectionTypeProperty);
            set => SetValue(ConnectionTypeProperty, value);
        }
    }

    /// <summary>A diagram command about to run (copy, paste, delete, ...), known by its name.</summary>
    public class DiagramCommand
    {
        public DiagramCommand(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class DiagramCancelEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }

    public class DiagramItemAddingEventArgs : DiagramCancelEventArgs
    {
        public DiagramItem Item { get; set; }
    }

    public class DiagramItemRemovingEventArgs : DiagramCancelEventArgs
    {
        public DiagramItem Item { get; set; }
    }

    public class DiagramConnectionConnectingEventArgs : DiagramCancelEventArgs
    {
        public DiagramConnection Connection { get; set; }

        public DiagramConnectionHandleType ConnectionHandleType { get; set; }

        public DiagramNode NewNode { get; set; }

        public string NewNodeConnectionPointName { get; set; }
    }

    public class DiagramConnectionConnectedEventArgs : EventArgs
    {
        public DiagramConnection Connection { get; set; }

        public DiagramConnectionHandleType ConnectionHandleType { get; set; }

        public DiagramNode NewNode { get; set; }

        public string NewNodeConnectionPointName { get; set; }
    }

    public class DiagramConnectionMovingEventArgs : DiagramCancelEventArgs
    {
        public DiagramConnection Connection { get; set; }
    }

    public class DiagramNodeMovedEventArgs : EventArgs
    {
        public DiagramNode Node { get; set; }
    }

    public class DiagramCommandExecutingEventArgs : DiagramCancelEventArgs
    {
        public DiagramCommand Command { get; set; }
    }

    /// <summary>
    /// Shows nodes (ItemsSource) and connections (ConnectionsSource) in a world space; the window (WindowRect,
    /// in world units) is the part shown in the viewport (ViewportRect, in screen units) at ZoomLevel.
    /// </summary>
    public class XamDiagram : Control
    {
        /// <summary>
        /// This stub only stores ItemsSource and ConnectionsSource and never turns them into nodes
        /// or connections in Items, unlike the Infragistics XamDiagram, which builds its diagram
        /// items from these sources.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            nameof(ItemsSource), typeof(IEnumerable), typeof(XamDiagram), new PropertyMetadata(null));

        public static readonly DependencyProperty ConnectionsSourceProperty = DependencyProperty.Register(
            nameof(ConnectionsSource), typeof(IEnumerable), typeof(XamDiagram), new PropertyMetadata(null));

        public static readonly DependencyProperty ZoomLevelProperty = DependencyProperty.Register(
            nameof(ZoomLevel), typeof(double), typeof(XamDiagram),
            new FrameworkPropertyMetadata(1d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty WindowRectProperty = DependencyProperty.Register(
            nameof(WindowRect), typeof(Rect), typeof(XamDiagram), new PropertyMetadata(Rect.Empty));

        public static readonly DependencyProperty DefaultDragInteractionProperty = DependencyProperty.Register(
            nameof(DefaultDragInteraction), typeof(DiagramDragInteraction), typeof(XamDiagram),
            new PropertyMetadata(DiagramDragInteraction.Select));

        public XamDiagram()
        {
            Items.CollectionChanged += (sender, e) =>
            {
                if (e.NewItems != null)
                    foreach (DiagramItem item in e.NewItems)
                        item.Diagram = this;
            };
        }

        public ObservableCollection<DiagramItem> Items { get; } = new ObservableCollection<DiagramItem>();

        public ObservableCollection<DiagramItem> SelectedItems { get; } = new ObservableCollection<DiagramItem>();

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public IEnumerable ConnectionsSource
        {
            get => (IEnumerable)GetValue(ConnectionsSourceProperty);
            set => SetValue(ConnectionsSourceProperty, value);
        }

        public double ZoomLevel
        {
            get => (double)GetValue(ZoomLevelProperty);
            set => SetValue(ZoomLevelProperty, value);
        }

        public Rect WindowRect
        {
            get
            {
                var rect = (Rect)GetValue(WindowRectProperty);
                return rect.IsEmpty ? new Rect(0, 0, ViewportRect.Width / ZoomLevel, ViewportRect.Height / ZoomLevel) : rect;
            }
            set => SetValue(WindowRectProperty, value);
        }

        public Rect ViewportRect => new Rect(0, 0, ActualWidth, ActualHeight);

        /// <summary>
        /// Only stored here; this stub handles no mouse drags, while the Infragistics diagram uses
        /// this setting to choose between selecting and scrolling when the user drags over empty
        /// space.
        /// </summary>
        public DiagramDragInteraction DefaultDragInteraction
        {
            get => (DiagramDragInteraction)GetValue(DefaultDragInteractionProperty);
            set => SetValue(DefaultDragInteractionProperty, value);
        }

        /// <summary>
        /// Nothing in this stub raises these events, so their handlers never run, whereas the
        /// Infragistics diagram raises them as the user adds, removes, connects and moves items and
        /// runs commands.
        /// </summary>
        public event EventHandler<DiagramItemAddingEventArgs> ItemAdding;

        public event EventHandler<DiagramItemRemovingEventArgs> ItemRemoving;

        public event EventHandler<DiagramConnectionConnectingEventArgs> ConnectionConnecting;

        public event EventHandler<DiagramConnectionConnectedEventArgs> ConnectionConnected;

        public event EventHandler<DiagramConnectionMovingEventArgs> ConnectionMoving;

        public event EventHandler<DiagramNodeMovedEventArgs> NodeMoved;

        public event EventHandler<DiagramCommandExecutingEventArgs> CommandExecuting;

        /// <summary>The world point under a viewport point.</summary>
        public Point ViewportToWorld(Point viewportPoint)
        {
            Rect window = WindowRect;
            return new Point(window.X + viewportPoint.X / ZoomLevel, window.Y + viewportPoint.Y / ZoomLevel);
        }

        /// <summary>Zooms and scrolls so that every node is in view.</summary>
        public void ScaleToFit()
        {
            var nodes = Items.OfType<DiagramNode>().ToList();
            if (nodes.Count == 0 || ActualWidth <= 0 || ActualHeight <= 0)
                return;

            double left = nodes.Min(x => x.Position.X);
            double top = nodes.Min(x => x.Position.Y);
            double right = nodes.Max(x => x.Position.X + x.ActualWidth);
            double bottom = nodes.Max(x => x.Position.Y + x.ActualHeight);
            double width = Math.Max(1, right - left);
            double height = Math.Max(1, bottom - top);
            ZoomLevel = Math.Min(ActualWidth / width, ActualHeight / height);
            WindowRect = new Rect(left, top, ActualWidth / ZoomLevel, ActualHeight / ZoomLevel);
        }
    }
}
