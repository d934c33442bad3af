/*
 * Keeps a TabGroupPane's selected tab and a bindable ActiveDocument in step, activating or
 * deactivating the tabs' view models as the selection moves. Selection changes in the control go
 * through SelectionChanged, which deactivates the removed tab's content, stores the added tab's
 * content in ActiveDocument and activates it. Changes to ActiveDocument from the binding go
 * through ActiveDocumentChanged, which finds the ContentPane with matching content and selects it.
 * Content is activated only if it implements IActivate, and deactivated only if it implements
 * IDeactivate.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using Infragistics.Windows.DockManager;
using Evmeto.RunbookStudio.Interfaces;

namespace Evmeto.RunbookStudio.Behaviors
{
    public class TabGroupPaneSelectedViewModelBehavior : Behavior<TabGroupPane>
    {
        public static readonly DependencyProperty ActiveDocumentProperty =
            DependencyProperty.RegisterAttached("ActiveDocument", typeof(object), typeof(TabGroupPaneSelectedViewModelBehavior),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(ActiveDocumentChanged)));

        public object ActiveDocument
        {
            get => GetValue(ActiveDocumentProperty);
            set => SetValue(ActiveDocumentProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.SelectionChanged += SelectionChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.SelectionChanged -= SelectionChanged;
        }


        private static void ActiveDocumentChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var behavior = sender as TabGroupPaneSelectedViewModelBehavior;

            if (behavior == null)
            {
                return;
            }

            var tabControl = behavior.AssociatedObject;
            if (tabControl == null)
            {
                return;
            }

            if (tabControl.SelectedContent == e.NewValue)
            {
                // Content is already active, don't process this request, as doing so will cause an infinite loop
                return;
            }

            // Only ContentPane items are searched. If no pane holds the new value, the current
            // selection is left unchanged.
            foreach (var item in tabControl.Items.OfType<ContentPane>())
            {
                if (item.Content == e.NewValue)
                {
                    if (item == tabControl.SelectedValue)
                    {
                        // already selected
                        return;
                    }

                    // Make sure old view model is deactivated when selected tab changes
                    TryDeactivate(e.OldValue);
                    tabControl.SelectedValue = item;
                    TryActivate(e.NewValue);
                    return;
                }
            }
        }


        private void SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            var tabControl = sender as TabGroupPane;
            if (tabControl == null)
            {
                return;
            }

            // Only the first removed ContentPane is deactivated.
            var removed = args.RemovedItems.OfType<ContentPane>().FirstOrDefault();
            if (removed != null)
            {
                TryDeactivate(removed.Content);
                // With one item left in the group, ActiveDocument is set to null. If the same
                // event also carries an added pane, the assignment below replaces that null.
                if (tabControl.Items.Count == 1)
                {
                    ActiveDocument = null;
                }
            }

            // Only the first ContentPane in AddedItems is used. An event with no added pane leaves
            // ActiveDocument as set above.
            var added = args.AddedItems.OfType<ContentPane>().FirstOrDefault();
            if (added == null)
            {
                return;
            }

            ActiveDocument = added.Content;
            TryActivate(added.Content);            
        }

        /// <summary>
        /// Content that does not implement IActivate is ignored, so plain objects can be shown in
        /// tabs without extra interfaces.
        /// </summary>
        private static void TryActivate(object value)
        {
            if (value is IActivate activatable)
            {
                activatable.Activate();
            }
        }

        private static void TryDeactivate(object value)
        {
            if (value is IDeactivate deactivatable)
            {
                deactivatable.Deactivate(false);
            }
        }
    }
}
