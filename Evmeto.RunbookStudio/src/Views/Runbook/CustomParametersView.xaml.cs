/*
 * Code-behind for a user control that edits free-text additional parameters. DataContext and
 * ViewModel are kept in step in both directions, and while the control is active its
 * AdditionalParameters text box is bound two ways to the view model's AdditionalParameters.
 */
using System.Windows;
using System.Windows.Controls;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;
using ReactiveUI.Wpf;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    /// <summary>
    /// Interaction logic for CustomParametersView.xaml
    /// </summary>
    public partial class CustomParametersView : UserControl, IViewFor<CustomParametersViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(CustomParametersViewModel), typeof(CustomParametersView));

        public CustomParametersView()
        {
            InitializeComponent();

            // Copies a DataContext change into ViewModel; a context of another type gives null.
            DataContextChanged += (s, e) => { ViewModel = e.NewValue as CustomParametersViewModel; };

            this.WhenActivated(d =>
            {
                // Pushes ViewModel back into DataContext, so a view model set directly also
                // reaches XAML bindings. When the value is the one DataContext already holds, WPF
                // raises no DataContextChanged, which keeps the two handlers from looping.
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                // Registered with d, so the binding is disposed on deactivation.
                d(this.Bind(ViewModel, vm => vm.AdditionalParameters, v => v.AdditionalParameters.Text));
            });
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (CustomParametersViewModel) value;
        }

        public CustomParametersViewModel ViewModel
        {
            get => (CustomParametersViewModel) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }
    }
}
