/*
 * Pushes a PasswordBox's SecurePassword into a view model on each PasswordChanged. The Password
 * property serves only as a binding anchor: the behavior reads that binding's source object and
 * path, then sets the named property there by reflection.
 */
using System.Reflection;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interactivity;

namespace Evmeto.RunbookStudio.Behaviors
{
    public class PasswordBoxBindingBehavior : Behavior<PasswordBox>
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register("Password", typeof(SecureString), typeof(PasswordBoxBindingBehavior), new PropertyMetadata(null));

        protected override void OnAttached()
        {
            AssociatedObject.PasswordChanged += OnPasswordBoxValueChanged;
        }
        public SecureString Password
        {
            get { return (SecureString)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        private void OnPasswordBoxValueChanged(object sender, RoutedEventArgs e)
        {
            var expression = BindingOperations.GetBindingExpression(this, PasswordProperty);
            // The binding path is used as a single property name. A dotted path therefore finds no
            // property, and the update is skipped.
            var pi = expression?.DataItem.GetType().GetProperty(expression.ParentBinding.Path.Path);
            if (pi == null)
            {
                return;
            }

            pi.SetValue(expression.DataItem, AssociatedObject.SecurePassword, null);
        }
    }
}
