/*
 * Edits one nullable DateTime through a separate date editor and time editor. A change to
 * DateTimeValue goes to ValueChanged, which splits the value into a date part and a time-of-day
 * part and pushes each into its editor. Edits in either editor build a new DateTime from the
 * edited part plus the other part of the current value, then assign it back through DateTimeValue.
 * That setter compares TrimMilliseconds results and skips equal values. IsReadOnly copies its
 * read-only and tab-stop state onto both editors.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using Evmeto.RunbookStudio.Common.Extensions;

namespace Evmeto.RunbookStudio.Controls
{
    /// <summary>
    /// Interaction logic for DateTimeField.xaml
    /// </summary>
    public partial class DateTimeField
    {
        /// <summary>
        /// Binds two-way by default, so values assigned from the editors flow back to a bound
        /// source, and ValueChanged runs on each change.
        /// </summary>
        public static readonly DependencyProperty DateTimeValueProperty = DependencyProperty.Register("DateTimeValue", typeof(DateTime?), typeof(DateTimeField), new FrameworkPropertyMetadata(default(DateTime?), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ValueChanged));

        public DateTimeField()
        {
            InitializeComponent();
            // Points the XAML bindings inside LayoutRoot at this control instead of an inherited
            // data context.
            LayoutRoot.DataContext = this;
        }

        public DateTime? DateTimeValue
        {
            get
            {
                var dateTimeValue = (DateTime?)GetValue(DateTimeValueProperty);
                return dateTimeValue?.TrimMilliseconds();
            }
            set
            {
                var trimmedValue = value?.TrimMilliseconds();

                // The getter also returns the TrimMilliseconds result, so both sides compare the
                // same way; when a handler re-assigns an unchanged combination, nothing is written
                // or logged.
                if (trimmedValue == DateTimeValue)
                {
                    return;
                }

                Trace.WriteLine($"DateTime Changed: {trimmedValue:s}");
                SetValue(DateTimeValueProperty, trimmedValue);
            }
        }

        private static void ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as DateTimeField;
            if (control == null)
                return;

            var newValue = e.NewValue as DateTime?;

            // A null value clears both editors.
            control.PART_DateInput.Value = newValue?.Date;
            control.PART_TimeInput.Value = newValue?.TimeOfDay;
        }

        private void PART_DateInput_OnValueChanged(object sender, EventArgs e)
        {
            // A null date leaves DateTimeValue as it is rather than clearing it.
            var newDate = PART_DateInput.DateValue?.Date;
            if (newDate.HasValue)
            {
                // Keeps the current time of day, or midnight when there is no value; e.g. a
                // current value of 2020-05-01 14:30:15 with a new date of 2020-06-02 gives
                // 2020-06-02 14:30:15.
                var existingEditorTime = DateTimeValue?.TimeOfDay.TrimMilliseconds() ?? TimeSpan.Zero;
                var combinedDateTime = DateTime.SpecifyKind(newDate.Value.Add(existingEditorTime), DateTimeKind.Unspecified);
                    
                Trace.WriteLine($"Date Input Changed: {combinedDateTime:s}");
                DateTimeValue = combinedDateTime;
            }

            PART_DateInput.InsertMode = false;
        }

        private void PART_TimeInput_OnValueChanged(object sender, RoutedEventArgs e)
        {
            if (PART_TimeInput.IsValueValid && 
                PART_TimeInput.Value is TimeSpan newTimeSpan)
            {
                // With no current value, the date falls back to today's UTC date, not the local
                // date.
                var existingEditorDate = DateTimeValue?.Date ?? DateTime.UtcNow.Date;
                var combinedDateTime = DateTime.SpecifyKind(existingEditorDate.Add(newTimeSpan), DateTimeKind.Unspecified);
                
                Trace.WriteLine($"Time Input Changed: {combinedDateTime:s}");
                DateTimeValue = combinedDateTime;
            }

            PART_TimeInput.InsertMode = false;
        }

        private void PART_TimeInput_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Commits a valid typed time on each key except Return, so the value follows the
            // typing.
            if (e.Key != Key.Return && 
                PART_TimeInput.IsValueValid && 
                PART_TimeInput.Value is TimeSpan newTimeSpan)
            {
                var existingEditorDate = DateTimeValue?.Date ?? DateTime.UtcNow.Date;
                var combinedDateTime = DateTime.SpecifyKind(existingEditorDate.Add(newTimeSpan), DateTimeKind.Unspecified);
                
                Trace.WriteLine($"Time Input Changed: {combinedDateTime:s}");
                DateTimeValue = combinedDateTime;
            }
            // Leaves the key unhandled so the editor still processes it.
            e.Handled = false;
        }

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(DateTimeField), new FrameworkPropertyMetadata(false, OnIsReadOnlyChanged));

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        private static void OnIsReadOnlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as DateTimeField;
            if (control == null)
                return;

            bool isReadOnly = (bool)e.NewValue;

            // Read-only editors also leave the tab order.
            control.PART_DateInput.IsTabStop = !isReadOnly;
            control.PART_TimeInput.IsTabStop = !isReadOnly;

            control.PART_DateInput.IsReadOnly = isReadOnly;
            control.PART_TimeInput.IsReadOnly = isReadOnly;
        }

        private void PART_TimeInput_OnEditModeValidationError(object sender, EditModeValidationErrorEventArgs e)
        {
            // If the editor gets into a bad state, just reset it to the current time
            if (DateTimeValue.HasValue)
            {
                // The editor is restored only when a value exists; with no value it is left in its
                // current state.
                PART_TimeInput.Value = DateTimeValue.Value.TimeOfDay;
            }
        }
    }
}
