/*
 * Code-behind for the monthly schedule editor, which has two modes: days of the month or a weekday
 * occurrence. Checking a mode radio button calls MonthlyScheduleType_Checked, which writes
 * ScheduleType on the view model. ScheduleType then flows back one way to set both radio buttons'
 * IsChecked and to show only the matching options panel. Selected days, the last-day flag, the
 * weekday and the occurrence are bound two ways. Occurrence passes through a pair of converters
 * that map between integers and the labels shown in the combo box. All bindings are created on
 * activation and disposed on deactivation.
 */
namespace Evmeto.RunbookStudio.Views.Automation
{
    using System;
    using System.Reactive.Disposables;
    using System.Windows;
    using System.Windows.Controls;
    using Evmeto.RunbookStudio.Extensions;
    using Evmeto.RunbookStudio.Models;
    using Evmeto.RunbookStudio.ViewModels.Runbook;
    using ReactiveUI;

    /// <summary>
    /// Base class for the editor.
    /// </summary>
    public abstract class MonthlyScheduleViewBase : ReactiveUserControl<MonthlyScheduleViewModel>
    {
    }

    public partial class MonthlyScheduleView
    {
        public MonthlyScheduleView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                //// Force the DataContext
                this.WhenAnyValue<MonthlyScheduleView, MonthlyScheduleViewModel>(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(disposables);

                // When switching between DaysOfMonth and DaysOfWeek, the selected option
                // must be updated to match ScheduleType - the opposite of UpdateSourceTrigger

                this.OneWayBind(
                    ViewModel,
                    vm => vm.ScheduleType,
                    v => v.MonthDaysOption.IsChecked,
                    x => x == AdvancedScheduleType.DaysOfMonth).DisposeWith(disposables);
                // Both radio states are driven from ScheduleType, so exactly one of them is
                // checked for either enum value.
                this.OneWayBind(
                    ViewModel,
                    vm => vm.ScheduleType,
                    v => v.WeekDaysOption.IsChecked,
                    x => x == AdvancedScheduleType.DaysOfWeek).DisposeWith(disposables);
                // Only the panel for the active mode is Visible; the other is Collapsed and so
                // takes no layout space.
                this.OneWayBind(
                    ViewModel,
                    vm => vm.ScheduleType,
                    v => v.MonthDaysOptions.Visibility,
                    x => x == AdvancedScheduleType.DaysOfMonth ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);
                this.OneWayBind(
                    ViewModel,
                    vm => vm.ScheduleType,
                    v => v.WeekDaysOptions.Visibility,
                    x => x == AdvancedScheduleType.DaysOfWeek ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);

                // Only the first error message from the view model's ValidationResult is shown, as
                // chosen by FirstErrorMessagesOrDefault.
                this.OneWayBind(
                    ViewModel,
                    vm => vm.ValidationResult,
                    v => v.ErrorMessageText.Text,
                    validationResult => validationResult.FirstErrorMessagesOrDefault()).DisposeWith(disposables);

                this.Bind(
                    ViewModel,
                    vm => vm.MonthDays,
                    v => v.MonthDays.SelectedDays).DisposeWith(disposables);

                this.Bind(
                    ViewModel,
                    vm => vm.LastDayOfMonth,
                    v => v.RunOnLastDay.IsChecked).DisposeWith(disposables);

                // Day goes straight to SelectedItem with no converter, so the combo box items must
                // be values of the view model's Day type.
                this.Bind(
                    ViewModel,
                    vm => vm.Day,
                    v => v.Day.SelectedItem).DisposeWith(disposables);

                this.Bind(
                    ViewModel,
                    vm => vm.Occurrence,
                    v => v.Occurrence.SelectedItem,
                    OccurenceIntToString,
                    OccurenceStringToInt).DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Maps -1 to "Last" and 1 through 4 to "First" through "Fourth". Null and any other
        /// number, such as 0 or 5, give null, which becomes the combo box's SelectedItem.
        /// </summary>
        private static string OccurenceIntToString(int? value)
        {
            if (!value.HasValue)
            {
                return null;
            }

            switch (value.GetValueOrDefault())
            {
                case -1:
                    return "Last";

                case 1:
                    return "First";

                case 2:
                    return "Second";

                case 3:
                    return "Third";

                case 4:
                    return "Fourth";
            }

            return null;
        }

        /// <summary>
        /// Reverses OccurenceIntToString through the item's ToString, so "Third" gives 3 and 3
        /// gives back "Third". A null item or an unmatched label gives null.
        /// </summary>
        private static int? OccurenceStringToInt(object value)
        {
            if (value == null)
            {
                return null;
            }

            switch (value.ToString())
            {
                case "Last":
                    return -1;

                case "First":
                    return 1;

                case "Second":
                    return 2;

                case "Third":
                    return 3;

                case "Fourth":
                    return 4;
            }

            return null;
        }

        /// <summary>
        /// Anything other than a RadioButton as sender is ignored.
        /// </summary>
        private void MonthlyScheduleType_Checked(object sender, RoutedEventArgs e)
        {
            var radioButton = sender as RadioButton;

            if (radioButton == null)
            {
                return;
            }

            // Only the exact name "MonthDaysOption", compared ordinally, selects DaysOfMonth;
            // every other radio button name selects DaysOfWeek.
            ViewModel.ScheduleType = radioButton.Name.Equals("MonthDaysOption", StringComparison.Ordinal)
                ? AdvancedScheduleType.DaysOfMonth
                : AdvancedScheduleType.DaysOfWeek;
        }
    }
}
