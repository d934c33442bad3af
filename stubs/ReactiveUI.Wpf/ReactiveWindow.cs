// Stand-in for ReactiveUI.Wpf's ReactiveWindow<TViewModel> (not served by any registry here): a Window that is
// the view of a view model, with a ViewModel dependency property and the DataContext kept in step.
using System.Windows;

namespace ReactiveUI
{
    public class ReactiveWindow<TViewModel> : Window, IViewFor<TViewModel>
        where TViewModel : class
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(TViewModel), typeof(ReactiveWindow<TViewModel>),
            new PropertyMetadata(null, ViewModelSync.OnViewModelChanged));

        public ReactiveWindow()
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
