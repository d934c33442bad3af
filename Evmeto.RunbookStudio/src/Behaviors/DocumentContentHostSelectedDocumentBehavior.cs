/*
 * Links the active document of a DocumentContentHost with a bindable IDocumentViewModel, in both
 * directions. When the host's active pane changes, that pane's Content is written to
 * ActiveDocument. This gives null if there is no active pane or if its content is not an
 * IDocumentViewModel. When ActiveDocument is set through the binding, the host's pane tree is
 * searched breadth-first for the ContentPane that holds that view model, and that pane is
 * activated.
 */
using Infragistics.Windows.DockManager;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interactivity;

namespace Evmeto.RunbookStudio.Behaviors
{
    public class DocumentContentHostSelectedDocumentBehavior : Behavior<DocumentContentHost>
    {
        /// <summary>
        /// Registered with RegisterAttached but read and written through the instance wrapper
        /// below. It binds two-way by default, so changes made on the host side flow back to the
        /// bound view model.
        /// </summary>
        public static readonly DependencyProperty ActiveDocumentProperty =
            DependencyProperty.RegisterAttached("ActiveDocument", typeof(IDocumentViewModel), typeof(DocumentContentHostSelectedDocumentBehavior),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(ActiveDocumentChanged)));

        public IDocumentViewModel ActiveDocument
        {
            get => GetValue(ActiveDocumentProperty) as IDocumentViewModel;
            set => SetValue(ActiveDocumentProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.ActiveDocumentChanged += AssociatedObjectOnActiveDocumentChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.ActiveDocumentChanged -= AssociatedObjectOnActiveDocumentChanged;
        }

        private void AssociatedObjectOnActiveDocumentChanged(object sender, RoutedPropertyChangedEventArgs<ContentPane> routedPropertyChangedEventArgs)
        {
            if (!(sender is DocumentContentHost host))
            {
                return;
            }

            ActiveDocument = host.ActiveDocument?.Content as IDocumentViewModel;
        }

        private static void ActiveDocumentChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var behavior = sender as DocumentContentHostSelectedDocumentBehavior;
            if (behavior == null)
            {
                return;
            }

            var host = behavior.AssociatedObject;
            if (host == null)
            {
                return;
            }

            // Starts from the host's top-level panes. Split panes and tab groups are expanded by
            // enqueueing their children, so documents nested at any depth are reached. If no pane
            // matches, nothing is activated.
            var queue = new Queue<object>(host.Panes);
            while (queue.Any())
            {
                var item = queue.Dequeue();

                switch (item)
                {
                    case SplitPane split:
                        foreach (var pane in split.Panes)
                        {
                            queue.Enqueue(pane);
                        }

                        break;
                    case TabGroupPane tabGroupPane:
                        foreach (var innerItem in tabGroupPane.Items)
                        {
                            queue.Enqueue(innerItem);
                        }

                        break;
                    case ContentPane contentPane when contentPane.Content == e.NewValue:

                        // Skips Activate when the pane is already the host's active document. That
                        // happens when this change was itself written by the host's
                        // ActiveDocumentChanged handler.
                        if (contentPane != host.ActiveDocument)
                        {
                            contentPane.Activate();
                        }

                        return;
                }
            }
        }
    }
}
