/*
 * Lets the user choose the weekdays of a weekly schedule and shows the first validation error for
 * that choice. Each of the seven day properties on WeeklyScheduleViewModel is bound two-way to the
 * checkbox of the same name, so ticking a box updates the view model and a view-model change ticks
 * the box. All bindings are created when the view activates and are disposed with it.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using Evmeto.RunbookStudio.Extensions;

namespace Evmeto.RunbookStudio.Views.Automation
{
    public partial class WeeklyScheduleView : UserControl, IViewFor<WeeklyScheduleViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(WeeklyScheduleViewModel), typeof(WeeklyScheduleView));

        public WeeklyScheduleView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                // Pushing ViewModel into DataContext lets any XAML binding in the view resolve
                // against the same view model.
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(disposables);

                this.Bind(ViewModel, vm => vm.Monday, v => v.Monday.IsChecked)
                    .DisposeWith(disposables);

                this.Bind(ViewModel, vm => vm.Tuesday, v => v.Tuesday.IsChecked)
                    .DisposeWith(disposables);

                this.Bind(ViewModel, vm => vm.Wednesday, v => v.Wednesday.IsChecked)
                    .DisposeWith(disposables);

                this.Bind(ViewModel, vm => vm.Thursday, v => v.Thursday.IsChecked)
                    .DisposeWith(disposables);

                this.Bind(ViewModel, vm => vm.Friday, v => v.Friday.IsChecked)
                    .DisposeWith(disposables);

                this.Bind(ViewModel, vm => vm.Saturday, v => v.Saturday.IsChecked)
                    .DisposeWith(disposables);

                this.Bind(ViewModel, vm => vm.Sunday, v => v.Sunday.IsChecked)
                    .DisposeWith(disposables);

                // The converter reduces the whole ValidationResult to the single string
                // FirstErrorMessagesOrDefault returns, and the text is refreshed each time
                // ValidationResult changes.
                this.OneWayBind(ViewModel, vm => vm.ValidationResult,
                    v => v.ErrorMessageText.Text,
                    validationResult => validationResult.FirstErrorMessagesOrDefault())
                    .DisposeWith(disposables);
            });
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // A value that is not a WeeklyScheduleViewModel makes the cast throw
            // InvalidCastException.
            set => ViewModel = (WeeklyScheduleViewModel)value;
        }

        public WeeklyScheduleViewModel ViewModel
        {
            get => (WeeklyScheduleViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }
    }
}
