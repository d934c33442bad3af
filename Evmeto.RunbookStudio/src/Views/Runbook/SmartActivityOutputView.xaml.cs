/*
 * Lets the user pick a smart activity's output from Properties, kept in step both ways with
 * SelectedProperty. The view model may arrive as DataContext, from a data template, or through
 * ViewModel, and each is mirrored into the other.
 */
using System.Windows;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    public partial class SmartActivityOutputView : IViewFor<SmartActivityOutputViewModel>
    {
        /// <summary>
        /// View for a smart activity's output path: the output is picked from the activity's
        /// outputs.
        /// </summary>
        public SmartActivityOutputView()
        {
            InitializeComponent();

            // A DataContext of any other type sets ViewModel to null rather than failing.
            DataContextChanged += (sender, e) => ViewModel = e.NewValue as SmartActivityOutputViewModel;

            this.WhenActivated(d =>
            {
                // Setting a dependency property to its current value raises no change, so this
                // mirror and the one above settle instead of looping.
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.OneWayBind(ViewModel, vm => vm.Properties, v => v.PropertiesBox.ItemsSource));
                d(this.Bind(ViewModel, vm => vm.SelectedProperty, v => v.PropertiesBox.SelectedItem));
            });
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (SmartActivityOutputViewModel)value;
        }

        public SmartActivityOutputViewModel ViewModel
        {
            get => (SmartActivityOutputViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel", typeof(SmartActivityOutputViewModel), typeof(SmartActivityOutputView));
    }
}
