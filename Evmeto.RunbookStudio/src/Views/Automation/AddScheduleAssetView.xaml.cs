/*
 * Code-behind for a dialog window that edits a schedule and connects its controls to the view
 * model through ReactiveUI bindings. Each binding is made inside WhenActivated, and its disposable
 * goes to d, so it is released when the window deactivates. Data flows from validation links to
 * state-driven enabling and visibility, then to two-way field bindings. Last come the nested
 * weekly and monthly option views, the save command and the dialog result.
 */
namespace Evmeto.RunbookStudio.Views.Automation
{
    using System;
    using System.Reactive.Linq;
    using System.Windows;
    using Evmeto.RunbookStudio.Extensions;
    using Evmeto.RunbookStudio.Models;
    using Evmeto.RunbookStudio.ViewModels.Automation;
    using ReactiveUI;

    /// <summary>
    /// Interaction logic for AddScheduleAssetView.xaml
    /// </summary>
    public partial class AddScheduleAssetView : ReactiveWindow<AddScheduleAssetViewModel>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AddScheduleAssetView"/> class.
        /// </summary>
        public AddScheduleAssetView()
        {
            // Creates the named controls that every binding below targets.
            InitializeComponent();

            // Mirrors ViewModel into DataContext, so ordinary XAML bindings resolve against the
            // same view model.
            this.WhenActivated(d => d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext)));

            // Bind validation summaries
            this.WhenActivated(d =>
            {
                // Each call pairs a control with a view model property name, passed with nameof so
                // the names stay in step with the properties.
                d(this.BindValidation(this.ViewModel, v => v.NameField, nameof(this.ViewModel.ScheduleName)));
                d(this.BindValidation(this.ViewModel, v => v.DescriptionField, nameof(this.ViewModel.Description)));
                d(this.BindValidation(this.ViewModel, v => v.StartTimeField, nameof(this.ViewModel.StartTime)));
                d(this.BindValidation(this.ViewModel, v => v.ExpiryTimeField, nameof(this.ViewModel.ExpiryTime)));
                d(this.BindValidation(this.ViewModel, v => v.DescriptionField, nameof(this.ViewModel.Description)));
                d(this.BindValidation(this.ViewModel, v => v.IntervalStatus, nameof(this.ViewModel.Interval)));
            });

            // One-way bindings
            this.WhenActivated(d =>
            {
                d(this.OneWayBind(this.ViewModel, vm => vm.IsNewSchedule, v => v.NameField.IsEnabled));
                // This binding converts the boolean to Visibility without an explicit converter.
                d(this.OneWayBind(this.ViewModel, vm => vm.IsRecurring, v => v.RecurrenceOptions.Visibility));
                // This is recomputed only when Frequency changes, with IsRecurring read at that
                // moment. For example, Week with IsRecurring true gives Visible, and Month gives
                // Collapsed.
                d(
                    this.OneWayBind(this.ViewModel, vm => vm.Frequency, v => v.WeeklyScheduleOptions.Visibility,
                        x => this.ViewModel.IsRecurring && x == ScheduleFrequency.Week
                            ? Visibility.Visible
                            : Visibility.Collapsed));
                d(
                    this.OneWayBind(this.ViewModel, vm => vm.Frequency, v => v.MonthlyScheduleOptions.Visibility,
                        x =>
                            this.ViewModel.IsRecurring && x == ScheduleFrequency.Month
                                ? Visibility.Visible
                                : Visibility.Collapsed));

                // Interval and frequency inputs are editable only for recurring schedules.
                d(this.OneWayBind(this.ViewModel, vm => vm.IsRecurring, v => v.IntervalField.IsEnabled));
                d(this.OneWayBind(this.ViewModel, vm => vm.IsRecurring, v => v.FrequencyField.IsEnabled));
            });

            // Two-way bindings
            this.WhenActivated(d =>
            {
                d(this.Bind(this.ViewModel, vm => vm.ScheduleName, v => v.NameField.Text));
                d(this.Bind(this.ViewModel, vm => vm.Description, v => v.DescriptionField.Text));
                d(this.Bind(this.ViewModel, vm => vm.IsRecurring, v => v.IsRecurringField.IsChecked));
                d(this.Bind(this.ViewModel, vm => vm.IsExpirationSet, v => v.ExpiresButton.IsChecked));
                d(this.Bind(this.ViewModel, vm => vm.StartTime, v => v.StartTimeField.DateTimeOffset));
                d(this.Bind(this.ViewModel, vm => vm.Frequency, v => v.FrequencyField.SelectedItem));
                d(this.Bind(this.ViewModel, vm => vm.Interval, v => v.IntervalField.Value));
                d(this.Bind(this.ViewModel, vm => vm.ExpiryTime, v => v.ExpiryTimeField.DateTimeOffset));

                // False maps to Collapsed rather than Hidden, so the hidden expiry picker takes no
                // layout space.
                d(this.OneWayBind(this.ViewModel, vm => vm.IsExpirationSet, v => v.ExpiryTimeField.Visibility,
                    x => x ? Visibility.Visible : Visibility.Collapsed));
            });

            // Schedule option, command and dialog result bindings
            this.WhenActivated(d =>
            {
                // The option controls receive their own view models and bind them independently of
                // this window.
                d(this.OneWayBind(this.ViewModel, vm => vm.WeeklySchedule, v => v.WeeklyScheduleOptions.ViewModel));
                d(this.OneWayBind(this.ViewModel, vm => vm.MonthlySchedule, v => v.MonthlyScheduleOptions.ViewModel));
                d(this.OneWayBind(this.ViewModel, vm => vm.SaveAndClose, v => v.OkButtion.Command));
                // Two-way, so setting DialogResult in the view model closes the window when it was
                // opened with ShowDialog.
                d(this.Bind(this.ViewModel, vm => vm.DialogResult, v => v.DialogResult));
            });
        }
    }
}
