// Stand-in for ReactiveUI.Wpf's ViewModelViewHost (not served by any registry here): a ContentControl that shows
// the view ReactiveUI's view locator resolves for its ViewModel (and ViewContract), or DefaultContent when there
// is no view model or no view for it.
using System.Windows;
using System.Windows.Controls;
using Splat;

namespace ReactiveUI
{
    public class ViewModelViewHost : ContentControl, IViewFor
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(object), typeof(ViewModelViewHost), new PropertyMetadata(null, OnHostChanged));

        public static readonly DependencyProperty ViewContractProperty = DependencyProperty.Register(
            nameof(ViewContract), typeof(string), typeof(ViewModelViewHost), new PropertyMetadata(null, OnHostChanged));

        public static readonly DependencyProperty DefaultContentProperty = DependencyProperty.Register(
            nameof(DefaultContent), typeof(object), typeof(ViewModelViewHost), new PropertyMetadata(null, OnHostChanged));

        public object ViewModel
        {
            get => GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        public string ViewContract
        {
            get => (string)GetValue(ViewContractProperty);
            set => SetValue(ViewContractProperty, value);
        }

        public object DefaultContent
        {
            get => GetValue(DefaultContentProperty);
            set => SetValue(DefaultContentProperty, value);
        }

        /// <summary>The locator used to find views; null: the one registered with Splat (ViewLocator.Current).</summary>
        public IViewLocator ViewLocator { get; set; }

        private static void OnHostChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ViewModelViewHost)d).ShowView();
        }

        private void ShowView()
        {
            object viewModel = ViewModel;
            if (viewModel == null)
            {
                Content = DefaultContent;
                return;
            }

            IViewLocator locator = ViewLocator ?? Locator.Current.GetService<IViewLocator>() ?? ReactiveUI.ViewLocator.Current;
            IViewFor view = locator.ResolveView(viewModel, ViewContract);
            if (view == null)
            {
                Content = DefaultContent;
                return;
            }

            view.ViewModel = viewModel;
            Content = view;
        }
    }
}
