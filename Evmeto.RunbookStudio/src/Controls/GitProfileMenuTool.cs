/*
 * Selection goes one way from clicks into SelectedItem, and from SelectedItem into the shown text.
 * A binding that sets SelectedItem from outside therefore also updates the caption.
 */
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Ribbon;

namespace Evmeto.RunbookStudio.Controls
{
    /// <summary>
    /// A ribbon drop-down listing the git profiles; its caption shows the selected profile and
    /// clicking an entry selects it.
    /// </summary>
    public class GitProfileMenuTool : MenuTool
    {
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(GitProfileMenuTool), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedItemChanged));

        public GitProfileMenuTool()
        {
            Header = Caption = "No profile";
            // Clicks on the child entries bubble up to this handler.
            AddHandler(MenuItem.ClickEvent, new RoutedEventHandler(OnItemClick));
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        private void OnItemClick(object sender, RoutedEventArgs e)
        {
            // Events that start at the tool itself are skipped, so only a click on an entry
            // changes the selection.
            if (e.OriginalSource is MenuItem item && !ReferenceEquals(item, this))
            {
                // Maps the clicked container back to the data item it was generated for.
                SelectedItem = ItemContainerGenerator.ItemFromContainer(item);
            }
        }

        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tool = (GitProfileMenuTool)d;
            // The text comes from the item's ToString, and null brings back "No profile".
            tool.Header = tool.Caption = e.NewValue?.ToString() ?? "No profile";
        }
    }
}
