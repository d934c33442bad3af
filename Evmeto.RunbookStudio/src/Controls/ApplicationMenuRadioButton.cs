using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Evmeto.RunbookStudio.Controls
{
    /// <summary>
    /// A page selector of the application menu (backstage): one of a group is checked and shown
    /// highlighted.
    /// </summary>
    public class ApplicationMenuRadioButton : RadioButton
    {
        public ApplicationMenuRadioButton()
        {
            HorizontalContentAlignment = HorizontalAlignment.Left;
            Padding = new Thickness(12, 6, 12, 6);
            Background = Brushes.Transparent;
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            Background = SystemColors.HighlightBrush;
            Foreground = SystemColors.HighlightTextBrush;
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            Background = Brushes.Transparent;
            ClearValue(ForegroundProperty);
        }
    }
}
