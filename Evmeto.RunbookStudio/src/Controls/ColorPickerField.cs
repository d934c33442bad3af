/*
 * Fills the combo box with every public static property of Colors, and shows each as a swatch next
 * to its name through a template built in code. SelectedColor and the selected item are kept in
 * step in both directions. A user selection writes SelectedColor in OnSelectionChanged. A
 * SelectedColor set from outside selects the first entry with an equal colour, and a new entry is
 * appended when none matches. The _updating flag stops that programmatic selection from being
 * written back as a second SelectedColor change.
 */
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Evmeto.RunbookStudio.Controls
{
    /// <summary>
    /// Picks a colour from the named colours, each shown as a swatch with its name. SelectedColor
    /// is null while nothing is picked; a colour that has no name is added to the list.
    /// </summary>
    public class ColorPickerField : ComboBox
    {
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register(nameof(SelectedColor), typeof(Color?), typeof(ColorPickerField), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        /// <summary>
        /// While this is true, OnSelectionChanged leaves SelectedColor alone.
        /// </summary>
        private bool _updating;

        public ColorPickerField()
        {
            // OnSelectedColorChanged casts ItemsSource back to List<NamedColor>, so any other
            // source type would break that cast.
            ItemsSource = typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Select(x => new NamedColor(x.Name, (Color)x.GetValue(null)))
                .ToList();

            var swatch = new FrameworkElementFactory(typeof(Rectangle));
            swatch.SetValue(WidthProperty, 14.0);
            swatch.SetValue(HeightProperty, 14.0);
            swatch.SetValue(MarginProperty, new Thickness(0, 0, 4, 0));
            swatch.SetValue(Shape.StrokeProperty, Brushes.Gray);
            // The binding path is read from each item, a NamedColor, which is the DataContext of
            // its row.
            swatch.SetBinding(Shape.FillProperty, new Binding(nameof(NamedColor.Brush)));
            var name = new FrameworkElementFactory(typeof(TextBlock));
            name.SetBinding(TextBlock.TextProperty, new Binding(nameof(NamedColor.Name)));
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            panel.AppendChild(swatch);
            panel.AppendChild(name);
            ItemTemplate = new DataTemplate { VisualTree = panel };
        }

        public Color? SelectedColor
        {
            get { return (Color?)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (!_updating)
            {
                // Clearing the selection turns into a null SelectedColor.
                SelectedColor = (SelectedItem as NamedColor)?.Color;
            }
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var field = (ColorPickerField)d;
            var color = (Color?)e.NewValue;
            var items = (System.Collections.Generic.List<NamedColor>)field.ItemsSource;
            // Where two names share a value, the entry that comes first in the list wins.
            var item = color is null ? null : items.FirstOrDefault(x => x.Color == color.Value);
            if (color != null && item is null)
            {
                // Color.ToString gives "#AARRGGBB" text; opaque 18,52,86 is shown as "#FF123456".
                // The Refresh is needed because a List raises no change notification.
                item = new NamedColor(color.Value.ToString(), color.Value);
                items.Add(item);
                field.Items.Refresh();
            }

            field._updating = true;
            // A null colour sets SelectedItem to null, which clears the selection.
            field.SelectedItem = item;
            field._updating = false;
        }

        /// <summary>
        /// A colour with the name shown for it.
        /// </summary>
        public sealed class NamedColor
        {
            public NamedColor(string name, Color color)
            {
                Name = name;
                Color = color;
                Brush = new SolidColorBrush(color);
            }

            public string Name { get; }

            public Color Color { get; }

            public Brush Brush { get; }
        }
    }
}
