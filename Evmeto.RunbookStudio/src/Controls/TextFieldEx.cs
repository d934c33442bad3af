using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Evmeto.RunbookStudio.Controls
{
    /// <summary>
    /// A text box whose text is pushed to its binding as the user types, and which Escape clears
    /// (used as a search box).
    /// </summary>
    public class TextFieldEx : TextBox
    {
        static TextFieldEx()
        {
            TextProperty.OverrideMetadata(typeof(TextFieldEx), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, null, true, System.Windows.Data.UpdateSourceTrigger.PropertyChanged));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape && !string.IsNullOrEmpty(Text))
            {
                Clear();
                e.Handled = true;
                return;
            }

            base.OnKeyDown(e);
        }
    }
}
