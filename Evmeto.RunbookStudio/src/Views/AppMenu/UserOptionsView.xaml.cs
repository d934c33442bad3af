/*
 * Code-behind for a user-options view that implements IViewFor by hand, backing ViewModel with a
 * dependency property so ReactiveUI can activate it. The view model comes in through DataContext.
 * On activation, the option view models fill the list, the model's DialogResult flows one way into
 * the view, and the OK button runs Save.
 */
using ReactiveUI;
using System.Windows;
using System.Windows.Controls;
using Evmeto.RunbookStudio.ViewModels.AppMenu;

namespace Evmeto.RunbookStudio.Views.AppMenu
{
    /// <summary>
    /// Interaction logic for UserOptionsView.xaml
    /// </summary>
    public partial class UserOptionsView : IViewFor<UserOptionsViewModel>
    {
        public UserOptionsView()
        {
            InitializeComponent();
            DataContextChanged += (sender, e) => ViewModel = e.NewValue as UserOptionsViewModel;

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                d(this.OneWayBind(ViewModel, vm => vm.OptionViewModels, v => v.OptionsList.ItemsSource));
                d(this.OneWayBind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
                d(this.BindCommand(ViewModel, vm => vm.Save, v => v.OkButton));
            });
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // A value of another type throws InvalidCastException, while null passes through.
            set { ViewModel = (UserOptionsViewModel)value; }
        }

        public UserOptionsViewModel ViewModel
        {
            get { return (UserOptionsViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        /// <summary>
        /// Storing the view model in a dependency property lets DataContext changes and bindings
        /// update it and raise change notifications.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
          DependencyProperty.Register("ViewModel", typeof(UserOptionsViewModel), typeof(UserOptionsView));
    }
}
