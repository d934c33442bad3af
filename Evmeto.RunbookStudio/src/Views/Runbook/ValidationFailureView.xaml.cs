/*
 * Shows one validation failure as its message text plus an icon picked by severity. The view
 * implements IViewFor itself and stores ViewModel in a dependency property, so DataContext
 * changes, the non-generic interface and the activation bindings all read and write the same
 * value.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Media.Imaging;
using FluentValidation;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    /// <summary>
    /// Interaction logic for ValidationFailureView.xaml
    /// </summary>
    public partial class ValidationFailureView : IViewFor<ValidationFailureViewModel>
    {
        /// <summary>
        /// Static, so all instances share one bitmap per severity instead of loading the image for
        /// each failure shown.
        /// </summary>
        private static readonly BitmapImage ErrorImage = new BitmapImage(new Uri("/Images/MessageBox_Error_32x32.png", UriKind.Relative));
        private static readonly BitmapImage WarningImage = new BitmapImage(new Uri("/Images/MessageBox_Warning_32x32.png", UriKind.Relative));
        private static readonly BitmapImage InfoImage = new BitmapImage(new Uri("/Images/MessageBox_Info_32x32.png", UriKind.Relative));

        /// <summary>
        /// Backing the property with a dependency property lets WPF notify ReactiveUI when
        /// ViewModel changes, so the bindings below follow it.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = 
            DependencyProperty.Register(nameof(ViewModel), typeof (ValidationFailureViewModel), typeof (ValidationFailureView));

        public ValidationFailureView()
        {
            InitializeComponent();

            DataContextChanged += (s, e) => ViewModel = e.NewValue as ValidationFailureViewModel;

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                d(this.OneWayBind(ViewModel, vm => vm.ErrorMessage, v => v.ErrorMessageText.Text));
                d(this.OneWayBind(ViewModel, vm => vm.Severity, v => v.SeverityImage.Source, SeverityToImage));
            });
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // A null value passes the cast, but a value of any other type throws
            // InvalidCastException.
            set => ViewModel = (ValidationFailureViewModel) value;
        }

        public ValidationFailureViewModel ViewModel
        {
            get => (ValidationFailureViewModel) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        /// <summary>
        /// Maps a severity to its shared bitmap, for example Severity.Warning gives WarningImage;
        /// any value outside the three cases returns null, leaving the icon empty.
        /// </summary>
        private static BitmapImage SeverityToImage(Severity severity)
        {
            switch (severity)
            {
                case Severity.Error: return ErrorImage;
                case Severity.Info: return InfoImage;
                case Severity.Warning: return WarningImage;
            }

            return null;
        }
    }
}
