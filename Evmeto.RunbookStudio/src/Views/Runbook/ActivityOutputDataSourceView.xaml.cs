/*
 * Connects an ActivityOutputDataSourceViewModel to this WPF view through ReactiveUI. The
 * DataContext and ViewModel property are kept in step in both directions. The activity list, the
 * selected activity, validation for the activity name and the output path designer are bound only
 * while the view is active, and each binding is released on deactivation.
 */
using System.Windows;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    public partial class ActivityOutputDataSourceView : IViewFor<ActivityOutputDataSourceViewModel>
    {
        public ActivityOutputDataSourceView()
        {
            InitializeComponent();

            // The "as" cast means any DataContext that is not this view model type leaves
            // ViewModel null.
            DataContextChanged += (sender, e) => ViewModel = e.NewValue as ActivityOutputDataSourceViewModel;

            this.WhenActivated(d =>
            {
                // Pushing ViewModel back into DataContext stops once both hold the same object, so
                // this does not loop with the handler above.
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                // nameof yields only the last member name, "ActivityName", which is the key passed
                // here.
                d(this.BindValidation(ViewModel, v => v.ActivityName, nameof(ViewModel.DataSource.ActivityName)));
                d(this.OneWayBind(ViewModel, vm => vm.Activities, v => v.ActivityName.ItemsSource));
                // Two-way, so picking an item in the list updates SelectedActivity and the
                // reverse.
                d(this.Bind(ViewModel, vm => vm.SelectedActivity, v => v.ActivityName.SelectedItem));
                d(this.OneWayBind(ViewModel, vm => vm.OutputPathDesigner, v => v.OutputPathDesigner.Content));
            });
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // A value of any other non-null type throws InvalidCastException here.
            set => ViewModel = (ActivityOutputDataSourceViewModel)value;
        }

        public ActivityOutputDataSourceViewModel ViewModel
        {
            get => (ActivityOutputDataSourceViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel", typeof(ActivityOutputDataSourceViewModel), typeof(ActivityOutputDataSourceView));
    }
}
