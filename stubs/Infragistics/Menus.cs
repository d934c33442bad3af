// Stand-in for the Infragistics WPF menus and data tree (Infragistics.Controls.Menus; not served by any
// registry here): context menus over WPF's ContextMenu/MenuItem, attached to elements through ContextMenuService,
// and a tree of data nodes, with only the members RunbookStudio uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.DragDrop;

namespace Infragistics.Controls.Menus
{
    /// <summary>Which mouse button opens a managed context menu.</summary>
    public enum OpenMode
    {
        None,
        RightClick,
        LeftClick
    }

    public class OpeningEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }

    /// <summary>A context menu that raises Opening (which may cancel) before it opens.</summary>
    public class XamContextMenu : ContextMenu
    {
        public event EventHandler<OpeningEventArgs> Opening;

        /// <summary>Raises Opening and opens the menu for the target unless a handler cancelled.</summary>
        public bool OpenFor(UIElement target)
        {
            var args = new OpeningEventArgs();
            Opening?.Invoke(this, args);
            if (args.Cancel || Items.Count == 0)
                return false;
            PlacementTarget = target;
            IsOpen = true;
            return true;
        }
    }

    public class XamMenuItem : MenuItem
    {
    }

    public class XamMenuSeparator : Separator
    {
    }

    /// <summary>Opens its ContextMenu when the element it is attached to is clicked (OpenMode).</summary>
    public class ContextMenuManager : DependencyObject
    {
        public static readonly DependencyProperty ContextMenuProperty = DependencyProperty.Register(
            nameof(ContextMenu), typeof(XamContextMenu), typeof(ContextMenuManager), new PropertyMetadata(null));

        public static readonly DependencyProperty OpenModeProperty = DependencyProperty.Register(
            nameof(OpenMode), typeof(OpenMode), typeof(ContextMenuManager), new PropertyMetadata(OpenMode.RightClick));

        private UIElement _element;

        public XamContextMenu ContextMenu
        {
            get => (XamContextMenu)GetValue(ContextMenuProperty);
            set => SetValue(ContextMenuProperty, value);
        }

        public OpenMode OpenMode
        {
            get => (OpenMode)GetValue(OpenModeProperty);
            set => SetValue(OpenModeProperty, value);
        }

        internal void Attach(UIElement element)
        {
            Detach();
            _element = element;
            if (element != null)
                element.PreviewMouseUp += OnMouseUp;
        }

        internal void Detach()
        {
            if (_element != null)
                _element.PreviewMouseUp -= OnMouseUp;
            _element = null;
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            bool opens = (OpenMode == OpenMode.RightClick && e.ChangedButton == MouseButton.Right)
                         || (OpenMode == OpenMode.LeftClick && e.ChangedButton == MouseButton.Left);
            if (opens && ContextMenu != null && ContextMenu.OpenFor(_element))
                e.Handled = true;
        }
    }

    /// <summary>Attaches a ContextMenuManager to an element.</summary>
    public static class ContextMenuService
    {
        public static readonly DependencyProperty ManagerProperty = DependencyProperty.RegisterAttached(
            "Manager", typeof(ContextMenuManager), typeof(ContextMenuService), new PropertyMetadata(null, OnManagerChanged));

        public static ContextMenuManager GetManager(DependencyObject element) => (ContextMenuManager)element.GetValue(ManagerProperty);

        public static void SetManager(DependencyObject element, ContextMenuManager value) => element.SetValue(ManagerProperty, value);

        private static void OnManagerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (e.OldValue as ContextMenuManager)?.Detach();
            (e.NewValue as ContextMenuManager)?.Attach(d as UIElement);
        }
    }

    /// <summary>How the nodes of one data type show in a XamDataTree.</summary>
    public class NodeLayout : DependencyObject
    {
        public string Key { get; set; }

        public string TargetTypeName { get; set; }

        public DataTemplate ItemTemplate { get; set; }
    }

    public class NodeLayoutCollection : ObservableCollection<NodeLayout>
    {
    }

    /// <summary>A node of a XamDataTree: one data item.</summary>
    public class XamDataTreeNode
    {
        public XamDataTreeNode(object data)
        {
            Data = data;
        }

        public object Data { get; }

        public bool IsMouseOver => Control?.IsMouseOver == true;

        public bool IsEditing { get; internal set; }

        public bool IsSelected { get; set; }

        public XamDataTreeNodeControl Control { get; internal set; }
    }

    /// <summary>The element that shows one node; its Content is the node's data.</summary>
    public class XamDataTreeNodeControl : ContentControl
    {
        public XamDataTreeNode Node { get; internal set; }
    }

    public class NodeEventArgs : EventArgs
    {
        public XamDataTreeNode Node { get; set; }
    }

    public class ActiveNodeChangedEventArgs : EventArgs
    {
        public XamDataTreeNode NewActiveTreeNode { get; set; }
    }

    public class NodeSelectionEventArgs : EventArgs
    {
        public IList<XamDataTreeNode> CurrentSelectedNodes { get; set; } = new List<XamDataTreeNode>();
    }

    /// <summary>A tree of data items (ItemsSource), one node active at a time.</summary>
    public class XamDataTree : Control
    {
        /// <summary>
        /// ItemsSource is only stored here. This stub builds no nodes from it and shows nothing,
        /// unlike XamDataTree, which creates and displays a node for each item.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            nameof(ItemsSource), typeof(IEnumerable), typeof(XamDataTree), new PropertyMetadata(null));

        public static readonly DependencyProperty SelectedDataItemsProperty = DependencyProperty.Register(
            "SelectedDataItems", typeof(object[]), typeof(XamDataTree), new PropertyMetadata(null));

        public static readonly DependencyProperty ActiveNodeProperty = DependencyProperty.Register(
            nameof(ActiveNode), typeof(XamDataTreeNode), typeof(XamDataTree), new PropertyMetadata(null, OnActiveNodeChanged));

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public NodeLayoutCollection GlobalNodeLayouts { get; } = new NodeLayoutCollection();

        public XamDataTreeNode ActiveNode
        {
            get => (XamDataTreeNode)GetValue(ActiveNodeProperty);
            set => SetValue(ActiveNodeProperty, value);
        }

        /// <summary>The data of the active node.</summary>
        public object ActiveDataItem
        {
            get => ActiveNode?.Data;
            // A new node is built around the value each time, with no Control attached. For such a
            // node, IsMouseOver stays false and ScrollNodeIntoView does nothing.
            set => ActiveNode = value == null ? null : new XamDataTreeNode(value);
        }

        public event EventHandler<ActiveNodeChangedEventArgs> ActiveNodeChanged;

        /// <summary>
        /// This stub never raises this event or the next three. In XamDataTree they fire when the
        /// selection changes, when an edit ends and when a node is dragged.
        /// </summary>
        public event EventHandler<NodeSelectionEventArgs> SelectedNodesCollectionChanged;

        public event EventHandler<NodeEventArgs> NodeExitedEditMode;

        public event EventHandler<DragDropStartEventArgs> NodeDraggingStart;

        public event EventHandler<DragDropEventArgs> NodeDragEnd;

        public bool EnterEditMode(XamDataTreeNode node)
        {
            if (node == null)
                return false;
            // Only the IsEditing flag is set, and nothing ever clears it. No editor appears and
            // NodeExitedEditMode never follows, unlike XamDataTree, which shows an editor for the
            // node.
            node.IsEditing = true;
            return true;
        }

        public void ScrollNodeIntoView(XamDataTreeNode node)
        {
            node?.Control?.BringIntoView();
        }

        private static void OnActiveNodeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tree = (XamDataTree)d;
            tree.ActiveNodeChanged?.Invoke(tree, new ActiveNodeChangedEventArgs
            {
                NewActiveTreeNode = (XamDataTreeNode)e.NewValue
            });
        }
    }
}
