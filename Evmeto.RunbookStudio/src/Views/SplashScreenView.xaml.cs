/*
 * Splash window that shows the view model's version and status text. It implements IViewFor
 * directly, with ViewModel stored as a dependency property. As in the other views,
 * DataContextChanged sets ViewModel, and activation binds ViewModel back into DataContext.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;
using Evmeto.RunbookStudio.ViewModels;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views
{
    /// <summary>
    /// Interaction logic for SplashScreenView.xaml
    /// </summary>
    public partial class SplashScreenView : Window, IViewFor<SplashScreenViewModel>
    {
        public SplashScreenView()
        {
            InitializeComponent();

            this.DataContextChanged += (s, e) =>
            {
                ViewModel = e.NewValue as SplashScreenViewModel;
            };

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                // One-way bindings refresh the text blocks whenever Version or Status changes on
                // the view model.
                d(this.OneWayBind(ViewModel, x => x.Version, x => x.VersionText.Text));
                d(this.OneWayBind(ViewModel, x => x.Status, x => x.StatusText.Text));
            });
        }

        #region IViewFor Implementation

        /// <summary>
        /// The untyped accessor used by ReactiveUI. The setter casts, so a value of another type
        /// throws InvalidCastException, while null passes through.
        /// </summary>
        object IViewFor.ViewModel
        {
            get
            {
                return ViewModel;
            }
            set
            {
                ViewModel = (SplashScreenViewModel)value;
            }
        }

        /// <summary>
        /// Storing ViewModel in the dependency property system lets WPF bindings and styles set it,
        /// and WhenAnyValue can observe its changes.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(SplashScreenViewModel), typeof(SplashScreenView));
        public SplashScreenViewModel ViewModel
        {
            get
            {
                return (SplashScreenViewModel)GetValue(ViewModelProperty);
            }
            set
            {
                SetValue(ViewModelProperty, value);
            }
        }
        #endregion

        private void SplashScreenView_OnLoaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
