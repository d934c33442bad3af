/*
 * Wraps an inner text box as a field control and exposes its text, line, read-only and length
 * settings as dependency properties. The constructor points the layout root's data context at the
 * control itself so markup bindings can read these properties. The multi-line and read-only change
 * callbacks write straight to the inner text box PART_TextBox instead.
 */
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;

namespace Evmeto.RunbookStudio.Controls
{
    /// <summary>
    /// Interaction logic for TextField.xaml
    /// </summary>
    public partial class TextField : FieldControl
    {
        /// <summary>
        /// Two-way by default, so a binding placed on Text carries the user's edits back to its
        /// source without an explicit Mode. The default value is null, not an empty string.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TextField), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty AcceptsReturnProperty =
            DependencyProperty.Register("AcceptsReturn", typeof(bool), typeof(TextField), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty IsMultiLineProperty =
            DependencyProperty.Register("IsMultiLine", typeof(bool), typeof(TextField), new FrameworkPropertyMetadata(false, OnIsMultilineChanged));

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(TextField), new FrameworkPropertyMetadata(false, OnIsReadOnlyChanged));

        public static readonly DependencyProperty MaxLengthProperty =
            DependencyProperty.Register("MaxLength", typeof(int), typeof(TextField), new FrameworkPropertyMetadata(0));

        public static readonly DependencyProperty IsReadOnlyCaretVisibleProperty =
            DependencyProperty.Register("IsReadOnlyCaretVisible", typeof(bool), typeof(TextField), new PropertyMetadata(false));

        public TextField()
        {
            this.InitializeComponent();
            // Bindings inside the markup resolve against this control, so they see Text,
            // IsReadOnly and the other properties declared here.
            this.LayoutRoot.DataContext = this;
        }

        public bool AcceptsReturn
        {
            get
            {
                return (bool)GetValue(AcceptsReturnProperty);
            }

            set
            {
                SetValue(AcceptsReturnProperty, value);
            }
        }

        public bool IsMultiLine
        {
            get
            {
                return (bool)GetValue(IsMultiLineProperty);
            }

            set
            {
                SetValue(IsMultiLineProperty, value);
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return (bool)GetValue(IsReadOnlyProperty);
            }

            set
            {
                SetValue(IsReadOnlyProperty, value);
            }
        }

        public int MaxLength
        {
            get
            {
                return (int)GetValue(MaxLengthProperty);
            }

            set
            {
                SetValue(MaxLengthProperty, value);
            }
        }

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }

            set
            {
                SetValue(TextProperty, value);
            }
        }

        public bool IsReadOnlyCaretVisible
        {
            get
            {
                return (bool)GetValue(IsReadOnlyCaretVisibleProperty);
            }

            set
            {
                SetValue(IsReadOnlyCaretVisibleProperty, value);
            }
        }

        /// <summary>
        /// Runs on each change of IsMultiLine, but only a change to true does anything: the inner
        /// text box gets a fixed height of 80, accepts Enter as a newline and wraps long lines. The
        /// pattern match also skips the work when d is not a TextField.
        /// </summary>
        private static void OnIsMultilineChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textField = d as TextField;

            if (textField is object && e.NewValue is bool isMultiline && isMultiline)
            {
                textField.PART_TextBox.Height = 80;
                textField.PART_TextBox.AcceptsReturn = true;
                textField.PART_TextBox.TextWrapping = TextWrapping.Wrap;
            }
        }

        private static void OnIsReadOnlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textField = d as TextField;

            if (textField is null)
            {
                return;
            }

            // The unguarded cast holds because the property is registered as bool with a false
            // default, so the new value is always a boxed bool.
            var isReadOnly = (bool)e.NewValue;

            // A read-only field drops out of the Tab order and an editable one rejoins it; for
            // example, IsReadOnly true gives IsTabStop false.
            textField.PART_TextBox.IsTabStop = !isReadOnly;
            textField.PART_TextBox.IsReadOnly = isReadOnly;
            textField.PART_TextBox.IsReadOnlyCaretVisible = false;
        }
    }
}
