// Stand-in for the Infragistics WPF ribbon (Infragistics.Windows.Ribbon; not served by any registry here): plain
// WPF windows, menus, buttons and combo boxes with only the members RunbookStudio's ShellView sets or calls.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Infragistics.Windows.Ribbon
{
    /// <summary>A window whose content is a RibbonWindowContentHost.</summary>
    public class XamRibbonWindow : Window
    {
    }

    /// <summary>Holds the ribbon above the window's content.</summary>
    public class RibbonWindowContentHost : ContentControl
    {
        public static readonly DependencyProperty RibbonProperty = DependencyProperty.Register(
            nameof(Ribbon), typeof(XamRibbon), typeof(RibbonWindowContentHost), new PropertyMetadata(null));

        public XamRibbon Ribbon
        {
            get => (XamRibbon)GetValue(RibbonProperty);
            set => SetValue(RibbonProperty, value);
        }
    }

    /// <summary>The ribbon: its tabs (the children in XAML), application menu and quick access toolbar.</summary>
    [ContentProperty(nameof(Tabs))]
    public class XamRibbon : Control
    {
        public static readonly DependencyProperty ApplicationMenu2010Property = DependencyProperty.Register(
            nameof(ApplicationMenu2010), typeof(ApplicationMenu2010), typeof(XamRibbon), new PropertyMetadata(null));

        public static readonly DependencyProperty QuickAccessToolbarProperty = DependencyProperty.Register(
            nameof(QuickAccessToolbar), typeof(QuickAccessToolbar), typeof(XamRibbon), new PropertyMetadata(null));

        public ObservableCollection<RibbonTabItem> Tabs { get; } = new ObservableCollection<RibbonTabItem>();

        public ApplicationMenu2010 ApplicationMenu2010
        {
            get => (ApplicationMenu2010)GetValue(ApplicationMenu2010Property);
            set => SetValue(ApplicationMenu2010Property, value);
        }

        public QuickAccessToolbar QuickAccessToolbar
        {
            get => (QuickAccessToolbar)GetValue(QuickAccessToolbarProperty);
            set => SetValue(QuickAccessToolbarProperty, value);
        }
    }

    public class ApplicationMenu2010 : ItemsControl
    {
    }

    /// <summary>An entry of the application menu: a header, a command, and optional content shown beside it.</summary>
    public class ApplicationMenu2010Item : MenuItem
    {
    }

    public class RibbonTabItem : HeaderedItemsControl
    {
    }

    public class RibbonGroup : ItemsControl
    {
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register(
            nameof(Caption), typeof(string), typeof(RibbonGroup), new PropertyMetadata(null));

        public string Caption
        {
            get => (string)GetValue(CaptionProperty);
            set => SetValue(CaptionProperty, value);
        }
    }

    public class QuickAccessToolbar : ItemsControl
    {
    }

    public class ButtonTool : Button
    {
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register(
            nameof(Caption), typeof(string), typeof(ButtonTool), new PropertyMetadata(null));

        public string Caption
        {
            get => (string)GetValue(CaptionProperty);
            set => SetValue(CaptionProperty, value);
        }
    }

    /// <summary>A drop-down tool: its items (tools in XAML, or ItemsSource) open under the caption.</summary>
    public class MenuTool : MenuItem
    {
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register(
            nameof(Caption), typeof(string), typeof(MenuTool), new PropertyMetadata(null));

        public string Caption
        {
            get => (string)GetValue(CaptionProperty);
            set => SetValue(CaptionProperty, value);
        }
    }

    /// <summary>A combo box in the ribbon; Value is the selected item.</summary>
    public class ComboEditorTool : ComboBox
    {
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register(
            nameof(Caption), typeof(string), typeof(ComboEditorTool), new PropertyMetadata(null));

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(object), typeof(ComboEditorTool),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((ComboEditorTool)d).SelectedItem = e.NewValue));

        public ComboEditorTool()
        {
            SelectionChanged += (sender, e) => Value = SelectedItem;
        }

        public string Caption
        {
            get => (string)GetValue(CaptionProperty);
            set => SetValue(CaptionProperty, value);
        }

        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }
    }
}

namespace Infragistics.Windows.Ribbon.Events
{
    /// <summary>A gallery item was clicked; Item is the clicked item.</summary>
    public class GalleryItemEventArgs : RoutedEventArgs
    {
        public GalleryItemEventArgs(GalleryItem item)
        {
            Item = item;
        }

        public GalleryItem Item { get; }
    }
}

namespace Infragistics.Windows.Ribbon
{
    public class GalleryItem : DependencyObject
    {
        public object Tag { get; set; }
    }

    /// <summary>A gallery of items (GalleryItem in XAML); clicking one raises ItemClicked.</summary>
    public class GalleryTool : ItemsControl
    {
        public event EventHandler<Events.GalleryItemEventArgs> ItemClicked;

        protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (ContainerFromElement((DependencyObject)e.OriginalSource) is DependencyObject container &&
                ItemContainerGenerator.ItemFromContainer(container) is GalleryItem item)
                ItemClicked?.Invoke(this, new Events.GalleryItemEventArgs(item));
        }
    }
}
