/*
 * Syncs one selected data item between a XamDataTree and a bindable SelectedData, in both
 * directions. When the tree's node selection changes, the first selected node is scrolled into
 * view and its Data is pushed to SelectedData. When SelectedData changes from outside, the tree's
 * selected data items are replaced with an array that holds just that value.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interactivity;
using Infragistics.Controls.Menus;


namespace Evmeto.RunbookStudio.Behaviors
{
    public class DataTreeSelectedItemsBehavior : Behavior<XamDataTree>
    {
        public static readonly DependencyProperty SelectedDataProperty =
            DependencyProperty.Register("SelectedData", typeof (object),
                typeof (DataTreeSelectedItemsBehavior),
                new UIPropertyMetadata(null, OnSelectedDataChanged));
        
        public object SelectedData
        {
            get { return GetValue(SelectedDataProperty); }
            set { SetValue(SelectedDataProperty, value); }
        }

        private static void OnSelectedDataChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var behavior = sender as DataTreeSelectedItemsBehavior;
            if (behavior == null)
            {
                return;
            }

            var tree = behavior.AssociatedObject;
            var list = new List<object>();
            if (e.NewValue != null)
            {
                list.Add(e.NewValue);
            }

            // A null new value produces an empty array, so the tree gets no selected items rather
            // than a null entry.
            tree.SetValue(XamDataTree.SelectedDataItemsProperty, list.ToArray());
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.SelectedNodesCollectionChanged += SelectedNodesCollectionChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.SelectedNodesCollectionChanged -= SelectedNodesCollectionChanged;
        }

        private void SelectedNodesCollectionChanged(object source, NodeSelectionEventArgs e)
        {
            var node = e.CurrentSelectedNodes.FirstOrDefault();
            // An empty selection leaves SelectedData at its previous value, so clearing the tree's
            // selection does not push null.
            if (node == null)
            {
                return;
            }

            AssociatedObject.ScrollNodeIntoView(node);
            SelectedData = e.CurrentSelectedNodes.Select(x => x.Data).FirstOrDefault();
        }
    }
}
