// Stand-in for the remaining Infragistics WPF pieces RunbookStudio uses (not served by any registry here): the data grid
// (Infragistics.Windows.DataPresenter), the Outlook bar, the tab control (Infragistics.Windows.Controls) and the
// theme location helper (Infragistics.Themes), over plain WPF controls, with only the members RunbookStudio uses.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Infragistics.Windows.DataPresenter
{
    /// <summary>A grid of the items of DataSource; ActiveDataItem is the item of the active row.</summary>
    public class XamDataGrid : DataGrid
    {
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register(
            nameof(DataSource), typeof(IEnumerable), typeof(XamDataGrid),
            new PropertyMetadata(null, (d, e) => ((XamDataGrid)d).ItemsSource = (IEnumerable)e.NewValue));

        public static readonly DependencyProperty ActiveDataItemProperty = DependencyProperty.Register(
            nameof(ActiveDataItem), typeof(object), typeof(XamDataGrid),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((XamDataGrid)d).SelectedItem = e.NewValue));

        public XamDataGrid()
        {
            IsReadOnly = true;
            SelectionChanged += (sender, e) => ActiveDataItem = SelectedItem;
        }

        public IEnumerable DataSource
        {
            get => (IEnumerable)GetValue(DataSourceProperty);
            set => SetValue(DataSourceProperty, value);
        }

        public object ActiveDataItem
        {
            get => GetValue(ActiveDataItemProperty);
            set => SetValue(ActiveDataItemProperty, value);
        }
    }
}

namespace Infragistics.Windows.DataPresenter.Events
{
    // RunbookStudio imports this namespace and uses none of its types; a namespace shows in a referenced assembly only
    // through a type in it, hence this one.
    internal static class NamespaceAnchor
    {
    }
}

namespace Infragistics.Windows.OutlookBar
{
    public class OutlookBarGroup : HeaderedContentControl
    {
    }

    /// <summary>Groups stacked like Outlook's navigation bar; one SelectedGroup at a time.</summary>
    public class XamOutlookBar : Control
    {
        public static readonly DependencyProperty GroupsSourceProperty = DependencyProperty.Register(
            nameof(GroupsSource), typeof(IEnumerable), typeof(XamOutlookBar), new PropertyMetadata(null, OnGroupsSourceChanged));

        public static readonly DependencyProperty SelectedGroupProperty = DependencyProperty.Register(
            nameof(SelectedGroup), typeof(OutlookBarGroup), typeof(XamOutlookBar),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public ObservableCollection<OutlookBarGroup> Groups { get; } = new ObservableCollection<OutlookBarGroup>();

        public IEnumerable GroupsSource
        {
            get => (IEnumerable)GetValue(GroupsSourceProperty);
            set => SetValue(GroupsSourceProperty, value);
        }

        public OutlookBarGroup SelectedGroup
        {
            get => (OutlookBarGroup)GetValue(SelectedGroupProperty);
            set => SetValue(SelectedGroupProperty, value);
        }

        private static void OnGroupsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var bar = (XamOutlookBar)d;
            bar.Groups.Clear();
            if (e.NewValue is IEnumerable groups)
                foreach (object group in groups)
                    bar.Groups.Add(group as OutlookBarGroup ?? new OutlookBarGroup { Content = group });
        }
    }
}

namespace Infragistics.Windows.Controls
{
    public class XamTabControl : TabControl
    {
    }
}

namespace Infragistics.Themes
{
    public abstract class ThemeBase
    {
        /// <summary>The pack URI of a XAML file inside an assembly (given by its full name).</summary>
        public static string BuildLocationString(string assemblyFullName, string relativePath)
        {
            string assemblyName = assemblyFullName?.Split(',')[0].Trim();
            return $"pack://application:,,,/{assemblyName};component/{relativePath.Replace('\\', '/')}";
        }
    }
}

namespace Infragistics.Collections
{
    // RunbookStudio imports this namespace and uses none of its types; a namespace shows in a referenced assembly only
    // through a type in it, hence this one.
    internal static class NamespaceAnchor
    {
    }
}
