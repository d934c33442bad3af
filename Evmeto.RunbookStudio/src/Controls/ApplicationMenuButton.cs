using System.Windows;
using System.Windows.Controls;

namespace Evmeto.RunbookStudio.Controls
{
    /// <summary>
    /// A flat, left-aligned command button of the application menu (backstage).
    /// </summary>
    public class ApplicationMenuButton : Button
    {
        public ApplicationMenuButton()
        {
            HorizontalContentAlignment = HorizontalAlignment.Left;
            Padding = new Thickness(12, 6, 12, 6);
            Background = System.Windows.Media.Brushes.Transparent;
            BorderThickness = new Thickness(0);
        }
    }
}
