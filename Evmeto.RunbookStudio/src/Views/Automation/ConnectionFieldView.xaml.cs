using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Views.Automation
{
    /// <summary>
    /// Interaction logic for ConnectionFieldView.xaml
    /// </summary>
    public partial class ConnectionFieldView : UserControl, IViewFor<ConnectionFieldViewModel>
    {
        /// <summary>
        /// This view binds nothing to named controls; its markup binds to the view model, which
        /// it carries as DataContext.
        /// </summary>
        public ConnectionFieldView()
        {
            InitializeComponent();
            this.WhenActivated(d =>
            {
                // Keeps DataContext in step with ViewModel while the view is active, so markup
                // bindings resolve against the view model.
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
            });
        }

        #region IViewFor<ConnectionFieldViewModel> Members

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(ConnectionFieldViewModel), typeof(ConnectionFieldView));

        // Provide strongly typed accessor for the ViewModel
        public ConnectionFieldViewModel ViewModel
        {
            get { return (ConnectionFieldViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        // Provide non-strongly typed accessor. This is needed since XAML cannot bind
        // to generic types. Be defining this accessor, this class may be used as
        // the View for ViewModelType in XAML bindings.
        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // A value that is not a ConnectionFieldViewModel throws InvalidCastException here.
            set { ViewModel = (ConnectionFieldViewModel)value; }
        }

        #endregion

    }
}
