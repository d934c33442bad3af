// Stand-in for ReactiveUI.Wpf's ViewModelViewHost (not served by any registry here): a ContentControl that shows
// the view ReactiveUI's view locator resolves for its ViewModel, with the ViewModel as the view's DataContext, or
// the ViewModel itself when there is no view for it (a string, a plain model).
using System.Windows;
using System.Windows.Controls;

namespace ReactiveUI
{
    public class ViewModelViewHost : ContentControl, IViewFor
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(object), typeof(ViewModelViewHost), new PropertyMetadata(null, OnHostChanged));

        public object ViewModel
        {
            get => GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        private static void OnHostChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ViewModelViewHost)d).ShowView();
        }

        private void ShowView()
        {
            object viewModel = ViewModel;
            IViewFor view = viewModel == null ? null : ViewLocator.Current.ResolveView(viewModel);
            if (view == null)
            {
                Content = viewModel;
                return;
            }

            // The view's own DataContext, so that it does not inherit the host's.
            if (view is FrameworkElement element)
                element.DataContext = viewModel;

            view.ViewModel = viewModel;
            Content = view;
        }
    }
}
