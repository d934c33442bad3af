/*
 * Builds its content once in the constructor: a 16×16 image and then a text, laid out in a
 * horizontal panel. Both are bound to the button's own ImageSource and Text, so setting those
 * properties updates the display. Assigning Content later would replace the panel, and neither
 * property would be shown any more.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace Evmeto.RunbookStudio.Controls
{
    /// <summary>
    /// A toggle button showing an image followed by a text (e.g. a stream filter with its count).
    /// </summary>
    public class ImageToggleButton : ToggleButton
    {
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register(nameof(ImageSource), typeof(ImageSource), typeof(ImageToggleButton), new PropertyMetadata(null));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(nameof(Text), typeof(string), typeof(ImageToggleButton), new PropertyMetadata(null));

        public ImageToggleButton()
        {
            // The image is drawn at a fixed 16×16 whatever the source's own size, and the right
            // margin spaces it from the text.
            var image = new Image { Width = 16, Height = 16, Margin = new Thickness(0, 0, 4, 0) };
            // Source = this binds to the button itself, so an inherited DataContext has no effect
            // on it.
            image.SetBinding(Image.SourceProperty, new Binding(nameof(ImageSource)) { Source = this });
            var text = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            text.SetBinding(TextBlock.TextProperty, new Binding(nameof(Text)) { Source = this });

            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(image);
            panel.Children.Add(text);
            Content = panel;
        }

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
    }
}
