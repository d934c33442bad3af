/*
 * A field label control that shows a text, a help marker with a tooltip and a required marker.
 * Each change callback toggles the Visibility of a named part directly instead of going through
 * bindings. A null or empty label collapses LayoutRoot. Target is stored as a plain dependency
 * property with no change callback.
 */
using System.Windows;
using System.Windows.Controls;
using Evmeto.RunbookStudio.Common.Extensions;

namespace Evmeto.RunbookStudio.Controls
{
    /// <summary>
    /// Interaction logic for FieldLabel.xaml
    /// </summary>
    public partial class FieldLabel
    {
        /// <summary>
        /// Defaults to null. Because the callback fires only on change, LayoutRoot keeps its markup
        /// visibility until Label first gets a different value.
        /// </summary>
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register(nameof(Label), typeof(string), typeof(FieldLabel),
                new PropertyMetadata(null, LabelChanged));

        /// <summary>
        /// Defaults to string.Empty rather than null, so setting HelpText to null still counts as a
        /// change and runs HelpTextChanged.
        /// </summary>
        public static readonly DependencyProperty HelpTextProperty =
            DependencyProperty.Register(nameof(HelpText), typeof(string), typeof(FieldLabel),
                new PropertyMetadata(string.Empty, HelpTextChanged));

        public static readonly DependencyProperty IsRequiredProperty =
            DependencyProperty.Register(nameof(IsRequired), typeof(bool), typeof(FieldLabel),
                new PropertyMetadata(false, IsRequiredChanged));

        public static readonly DependencyProperty TargetProperty =
            DependencyProperty.Register(nameof(Target), typeof(UIElement), typeof(FieldLabel));

        public FieldLabel()
        {
            InitializeComponent();

            // The DataContext goes on LayoutRoot rather than on the control, so the inner bindings
            // resolve against this control while bindings placed on the FieldLabel itself keep the
            // DataContext it inherits from its parent.
            LayoutRoot.DataContext = this;
        }

        public string HelpText
        {
            get { return (string)GetValue(HelpTextProperty); }
            set { SetValue(HelpTextProperty, value); }
        }

        public bool IsRequired
        {
            get { return (bool)GetValue(IsRequiredProperty); }
            set { SetValue(IsRequiredProperty, value); }
        }

        public UIElement Target
        {
            get { return (UIElement)GetValue(TargetProperty); }
            set { SetValue(TargetProperty, value); }
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        private static void LabelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The direct cast holds because these callbacks are registered only on FieldLabel.
            var control = (FieldLabel)d;
            var label = (string)e.NewValue;

            control.LayoutRoot.Visibility = label.IsNullOrEmpty() ? Visibility.Collapsed : Visibility.Visible;
        }

        private static void HelpTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (FieldLabel)d;
            var helpText = (string)e.NewValue;

            // The tooltip is assigned even when the text is empty. The visibility check on the
            // next line is what hides the marker in that case.
            control.PART_HelpText.ToolTip = helpText;
            control.PART_HelpText.Visibility = helpText.IsNullOrEmpty() ? Visibility.Collapsed : Visibility.Visible;
        }

        private static void IsRequiredChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (FieldLabel)d;
            var isRequired = (bool)e.NewValue;
            // Collapsed rather than Hidden, so the hidden marker takes no layout space.
            control.PART_RequiredIndicator.Visibility = isRequired ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
