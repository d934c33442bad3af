/*
 * Password input field that mirrors a PasswordBox into a SecureString Password dependency property
 * in both directions. A private IsUpdating flag marks writes that come from the box, so the
 * property callback does not push the same value back into it.
 */
using System.Security;
using System.Windows;
using System.Windows.Controls;
using Evmeto.RunbookStudio.Common.Extensions;

namespace Evmeto.RunbookStudio.Controls
{
    /// <summary>
    /// Interaction logic for PasswordField.xaml
    /// </summary>
    public partial class PasswordField : FieldControl
    {
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.Register(nameof(Password), typeof(SecureString), typeof(PasswordField), new PropertyMetadata(PasswordChanged));

        /// <summary>
        /// This flag is private and registered only so it can act as a re-entry guard between the
        /// box handler and PasswordChanged.
        /// </summary>
        private static readonly DependencyProperty IsUpdatingProperty =
            DependencyProperty.Register(nameof(IsUpdating), typeof(bool), typeof(PasswordField));

        public PasswordField()
        {
            InitializeComponent();

            LayoutRoot.DataContext = this;
        }

        public SecureString Password
        {
            get { return (SecureString)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        private bool IsUpdating
        {
            get { return (bool)GetValue(IsUpdatingProperty); }
            set { SetValue(IsUpdatingProperty, value); }
        }
        private static void PasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (PasswordField)d;
            if (control.IsUpdating)
            {
                return;
            }

            // PasswordBox.Password accepts only a plain string, so the SecureString is converted
            // before it is assigned.
            var password = (e.NewValue as SecureString)?.ConvertToUnsecureString();

            control.PART_PasswordBox.Password = password;
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Without the guard, PasswordChanged would write the value back into the box, which
            // would raise this handler again. Each read of SecurePassword returns a new instance,
            // so the property changes on every edit.
            IsUpdating = true;
            Password = PART_PasswordBox.SecurePassword;
            IsUpdating = false;
        }
    }
}
