// Stand-in for the Infragistics WPF dock manager (Infragistics.Windows.DockManager; not served by any registry
// here): panes as plain WPF content controls and tab controls, with only the members RunbookStudio uses.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using Infragistics.Windows.Controls.Events;

namespace Infragistics.Windows.DockManager
{
    /// <summary>Where a pane starts out.</summary>
    public enum InitialPaneLocation
    {
        DockedLeft,
        DockedRight
    }

    /// <summary>Lays out docked panes around its content; commands run through ExecutingCommand first.</summary>
    public class XamDockManager : ContentControl
    {
        public static readonly DependencyProperty InitialLocationProperty = DependencyProperty.RegisterAttached(
            "InitialLocation", typeof(InitialPaneLocation), typeof(XamDockManager),
            new PropertyMetadata(InitialPaneLocation.DockedLeft));

        public static readonly RoutedEvent ExecutingCommandEvent = EventManager.RegisterRoutedEvent(
            nameof(ExecutingCommand), RoutingStrategy.Bubble, typeof(EventHandler<ExecutingCommandEventArgs>), typeof(XamDockManager));

        public ObservableCollection<SplitPane> Panes { get; } = new ObservableCollection<SplitPane>();

        public static InitialPaneLocation GetInitialLocation(DependencyObject d) => (InitialPaneLocation)d.GetValue(InitialLocationProperty);

        public static void SetInitialLocation(DependencyObject d, InitialPaneLocation value) => d.SetValue(InitialLocationProperty, value);

        public event EventHandler<ExecutingCommandEventArgs> ExecutingCommand
        {
            add => AddHandler(ExecutingCommandEvent, value);
            remove => RemoveHandler(ExecutingCommandEvent, value);
        }

    }

    /// <summary>Panes side by side (the children in XAML).</summary>
    [ContentProperty(nameof(Panes))]
    public class SplitPane : FrameworkElement
    {
        public ObservableCollection<FrameworkElement> Panes { get; } = new ObservableCollection<FrameworkElement>();
    }

    /// <summary>Content panes shown as tabs.</summary>
    public class TabGroupPane : TabControl
    {
    }

    /// <summary>A pane with a header and content.</summary>
    public class ContentPane : HeaderedContentControl
    {
        /// <summary>Brings the pane to front and gives it focus.</summary>
        public bool Activate()
        {
            if (Parent is Selector selector)
                selector.SelectedItem = this;
            Focus();
            return true;
        }
    }

    /// <summary>The document area: panes of documents, the active one raising ActiveDocumentChanged.</summary>
    [ContentProperty(nameof(Panes))]
    public class DocumentContentHost : Control
    {
        public static readonly DependencyProperty ActiveDocumentProperty = DependencyProperty.Register(
            nameof(ActiveDocument), typeof(ContentPane), typeof(DocumentContentHost),
            new PropertyMetadata(null, OnActiveDocumentChanged));

        public static readonly RoutedEvent ActiveDocumentChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(ActiveDocumentChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<ContentPane>), typeof(DocumentContentHost));

        public ObservableCollection<FrameworkElement> Panes { get; } = new ObservableCollection<FrameworkElement>();

        public ContentPane ActiveDocument
        {
            get => (ContentPane)GetValue(ActiveDocumentProperty);
            set => SetValue(ActiveDocumentProperty, value);
        }

        public event RoutedPropertyChangedEventHandler<ContentPane> ActiveDocumentChanged
        {
            add => AddHandler(ActiveDocumentChangedEvent, value);
            remove => RemoveHandler(ActiveDocumentChangedEvent, value);
        }

        private static void OnActiveDocumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DocumentContentHost)d).RaiseEvent(new RoutedPropertyChangedEventArgs<ContentPane>(
                (ContentPane)e.OldValue, (ContentPane)e.NewValue, ActiveDocumentChangedEvent));
        }
    }
}

namespace Infragistics.Windows.Controls.Events
{
    /// <summary>A command is about to run; setting Cancel stops it.</summary>
    public class ExecutingCommandEventArgs : RoutedEventArgs
    {
        public ExecutingCommandEventArgs(RoutedCommand command)
        {
            Command = command;
        }

        public RoutedCommand Command { get; }

        public bool Cancel { get; set; }
    }
}
