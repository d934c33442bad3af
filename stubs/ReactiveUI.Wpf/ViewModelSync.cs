// Stand-in for ReactiveUI.Wpf (not served by any registry here): keeps a view's ViewModel and DataContext in step,
// shared by ReactiveWindow<T> and ReactiveUserControl<T>.
using System.Windows;

namespace ReactiveUI
{
    internal static class ViewModelSync
    {
        /// <summary>ViewModel set: the DataContext follows (unless it already holds that object).</summary>
        public static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement element && !ReferenceEquals(element.DataContext, e.NewValue))
                element.DataContext = e.NewValue;
        }

        /// <summary>DataContext set to an object of the view model's type: the ViewModel follows.</summary>
        public static void OnDataContextChanged<TViewModel>(IViewFor<TViewModel> view, object newValue)
            where TViewModel : class
        {
            if (newValue is TViewModel viewModel && !ReferenceEquals(view.ViewModel, viewModel))
                view.ViewModel = viewModel;
        }
    }
}
