/*
 * Edits a user-typed output path; the view model may come as DataContext, from a data template, or
 * through ViewModel, and each is mirrored into the other.
 */
using System.Windows;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    public partial class UserDefinedOutputPathView : IViewFor<UserDefinedOutputPathViewModel>
    {
        /// <summary>
        /// View for an output path typed by the user: the text box edits OutputPath both ways.
        /// </summary>
        public UserDefinedOutputPathView()
        {
            InitializeComponent();

            // Any other DataContext type sets ViewModel to null, while the explicit IViewFor
            // setter below throws InvalidCastException for a value of another type.
            DataContextChanged += (sender, e) => ViewModel = e.NewValue as UserDefinedOutputPathViewModel;

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.Bind(ViewModel, vm => vm.OutputPath, v => v.PathBox.Text));
            });
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (UserDefinedOutputPathViewModel)value;
        }

        public UserDefinedOutputPathViewModel ViewModel
        {
            get => (UserDefinedOutputPathViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        /// <summary>
        /// Registered as a dependency property so XAML bindings can set ViewModel and the mirror in
        /// the constructor sees its changes.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel", typeof(UserDefinedOutputPathViewModel), typeof(UserDefinedOutputPathView));
    }
}
