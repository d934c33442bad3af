/*
 * Shows a password field for a secure connection. It copies the view model's name, help text,
 * required flag and validation result into the inner Field control and passes the password both
 * ways. ViewModel is backed by a dependency property, so WPF bindings or styles can set it, and
 * the non-generic IViewFor member forwards to it.
 */
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Views.Automation
{
    /// <summary>
    /// Interaction logic for SecureConnectionFieldView.xaml
    /// </summary>
    public partial class SecureConnectionFieldView : UserControl, IViewFor<SecureConnectionFieldViewModel>
    {
        /// <summary>
        /// Initialise the instance
        /// </summary>
        public SecureConnectionFieldView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                d(this.OneWayBind(ViewModel, vm => vm.HelpText, v => v.Field.HelpText));
                d(this.OneWayBind(ViewModel, vm => vm.Name, v => v.Field.Label));
                d(this.OneWayBind(ViewModel, vm => vm.IsRequired, v => v.Field.IsRequired));
                d(this.OneWayBind(ViewModel, x => x.ValidationResult, v => v.Field.ValidationResult));
                // Only the password binding is two-way, so edits in Field flow back to the view
                // model.
                d(this.Bind(ViewModel, x => x.Password, v => v.Field.Password));
            });
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // Assigning an object of any other type throws.
            set => ViewModel = (SecureConnectionFieldViewModel)value;
        }

        public SecureConnectionFieldViewModel ViewModel
        {
            get => (SecureConnectionFieldViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        public static readonly DependencyProperty ViewModelProperty = 
            DependencyProperty.Register(nameof(ViewModel), typeof(SecureConnectionFieldViewModel), typeof(SecureConnectionFieldView));
    }
}
