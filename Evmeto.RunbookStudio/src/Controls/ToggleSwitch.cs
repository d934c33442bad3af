/*
 * The static constructor builds a single ControlTemplate and installs it through metadata, so
 * every instance uses that template instead of the ToggleButton look. The template has no
 * ContentPresenter, so Content is never shown.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Evmeto.RunbookStudio.Controls
{
    /// <summary>
    /// An on/off switch: a rounded track with a knob that sits left when off and right (on a
    /// highlighted track) when on. Clicking toggles IsChecked.
    /// </summary>
    public class ToggleSwitch : ToggleButton
    {
        static ToggleSwitch()
        {
            // The names "Track" and "Knob" are the TargetName values the trigger setters below
            // refer to.
            var track = new FrameworkElementFactory(typeof(Border), "Track");
            track.SetValue(WidthProperty, 34.0);
            track.SetValue(HeightProperty, 16.0);
            // A radius of half the height gives round ends.
            track.SetValue(Border.CornerRadiusProperty, new CornerRadius(8));
            track.SetValue(Border.BackgroundProperty, Brushes.Gray);
            // With this padding, the inner area is 30×12. The 12-pixel knob fills the height and
            // moves 18 pixels between the left and right positions.
            track.SetValue(Border.PaddingProperty, new Thickness(2));

            var knob = new FrameworkElementFactory(typeof(Ellipse), "Knob");
            knob.SetValue(WidthProperty, 12.0);
            knob.SetValue(HeightProperty, 12.0);
            knob.SetValue(Shape.FillProperty, Brushes.White);
            knob.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Left);
            track.AppendChild(knob);

            var template = new ControlTemplate(typeof(ToggleSwitch)) { VisualTree = track };
            var on = new Trigger { Property = IsCheckedProperty, Value = true };
            on.Setters.Add(new Setter(Border.BackgroundProperty, SystemColors.HighlightBrush, "Track"));
            // Right alignment inside the padded track is what moves the knob across.
            on.Setters.Add(new Setter(HorizontalAlignmentProperty, HorizontalAlignment.Right, "Knob"));
            var disabled = new Trigger { Property = IsEnabledProperty, Value = false };
            // Opacity is set on the track, so it also dims the knob inside it.
            disabled.Setters.Add(new Setter(OpacityProperty, 0.5, "Track"));
            template.Triggers.Add(on);
            template.Triggers.Add(disabled);

            TemplateProperty.OverrideMetadata(typeof(ToggleSwitch), new FrameworkPropertyMetadata(template));
            // A null IsChecked, as three-state use allows, matches no trigger and looks like off.
            IsCheckedProperty.OverrideMetadata(typeof(ToggleSwitch), new FrameworkPropertyMetadata(false));
        }
    }
}
