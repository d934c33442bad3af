// Stand-in for ReactiveUI.Wpf's ReactiveUserControl<TViewModel> (not served by any registry here): a UserControl
// that is the view of a view model, with a ViewModel dependency property and the DataContext kept in step.
using System.Windows;
using System.Windows.Controls;

namespace ReactiveUI
{
    public class ReactiveUserControl<TViewModel> : UserControl, IViewFor<TViewModel>
        where TViewModel : class
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(TViewModel), typeof(ReactiveUserControl<TViewModel>),
            new PropertyMetadata(null, ViewModelSync.OnViewModelChanged));

        public ReactiveUserControl()
        {
            DataContextChanged += (sender, e) => ViewModelSync.OnDataContextChanged(this, e.NewValue);
        }

        public TViewModel ViewModel
        {
            get => (TViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (TViewModel)value;
        }
    }
}
