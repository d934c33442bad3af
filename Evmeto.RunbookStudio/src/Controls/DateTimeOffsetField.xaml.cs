using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using Infragistics.Controls.Editors;
using Evmeto.RunbookStudio.Common.Extensions;

namespace Evmeto.RunbookStudio.Controls
{
    /// <summary>
    /// Interaction logic for DateTimeOffsetField.xaml
    /// Representation of a DateTimeOffset().
    /// </summary>
    public partial class DateTimeOffsetField
    {
        public DateTimeOffsetField()
        {
            InitializeComponent();
            LayoutRoot.DataContext = this;
        }

        public static readonly DependencyProperty DateTimeOffsetProperty = DependencyProperty.Register(
            "DateTimeOffset",
            typeof(DateTimeOffset?), 
            typeof(DateTimeOffsetField),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, DateTimeValueChanged)
            );

        public DateTimeOffset? DateTimeOffset
        {
            get { return (DateTimeOffset?)GetValue(DateTimeOffsetProperty); }
            set
            {
                // It isn't enough to check whether a value has been set because the date can be something like 1990-01-01T16:00:00-08:00
                // which the editor will store as local time instead
                if (value == DateTimeOffset)
                    return;

                // Always stored as universal time, so the editors below show the zero-offset date
                // and time.
                SetValue(DateTimeOffsetProperty, value?.ToUniversalTime());
            }
        }

        private static void DateTimeValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as DateTimeOffsetField;
            if (control == null)
                return;

            var newValue = e.NewValue as DateTimeOffset?;

            // The stored value has a zero offset, so this date is the universal date, not the
            // local one.
            control.PART_DateInput.Value = newValue?.DateTime.Date;

            // The TimeSpan is still composed of Days, Hours, Minutes, Seconds, Milliseconds
            // We can pull the Hours, Minutes, Seconds out of a TimeSpan and just use those directly
            control.PART_TimeInput.Value = newValue?.TimeOfDay;
        }

        private static TimeSpan? ParseTimeSpan(string text)
        {
            int seconds = 0;
            int minutes = 0;

            // Empty text means no time, which lets the field stay null when there is no date
            // either.
            if (text.IsNullOrEmpty())
            {
                return null;
            }

            // Hours are one or two digits with an optional colon, e.g. "930" gives 9:30:00 and
            // "14:05:07" gives 14:05:07; a first digit 3 to 9 is an hour on its own, and text not
            // starting with a digit counts as midnight.
            var hoursMatch = Regex.Match(text, @"^([0-2]\d?|[3-9])\:?");
            if (!hoursMatch.Success)
            {
                return TimeSpan.Zero;
            }
            var hours = int.Parse(hoursMatch.Groups[1].Value, CultureInfo.InvariantCulture);
            text = text.Substring(hoursMatch.Length);

            var minutesMatch = Regex.Match(text, @"^([0-5]\d?)\:?");
            if (minutesMatch.Success)
            {
                minutes = int.Parse(minutesMatch.Groups[1].Value, CultureInfo.InvariantCulture);
                text = text.Substring(minutesMatch.Length);
            }

            var secondsMatch = Regex.Match(text, @"^([0-5]\d?)");
            if (secondsMatch.Success)
            {
                seconds = int.Parse(secondsMatch.Groups[1].Value, CultureInfo.InvariantCulture);
            }
            
            // The hours pattern accepts up to 29, and a TimeSpan of 24 hours or more rolls into
            // the next day when added to the date.
            return new TimeSpan(hours, minutes, seconds);
        }

        private void PART_DateInput_OnValueChanged(object sender, EventArgs e)
        {
            var date = PART_DateInput.DateValue;
            if (date.HasValue)
            {
                // The picked date is treated as universal so it lines up with the stored value,
                // which is always universal.
                var dateUtc = DateTime.SpecifyKind(date.Value, DateTimeKind.Utc);
                // Only the time of day is carried over, so changing the date keeps the entered
                // time.
                var existingTimeOfDay = DateTimeOffset?.TimeOfDay ?? TimeSpan.Zero;

                DateTimeOffset = dateUtc.Add(existingTimeOfDay);
            }
            else
            {
                DateTimeOffset = null;
            }
        }

        private void PART_TimeInput_OnLostKeyboardFocus(object sender, RoutedEventArgs e)
        {
            var time = ParseTimeSpan(PART_TimeInput.Text);
            // Runs when there is a stored value or typed text; an empty box on a stored value
            // resets the time to midnight rather than clearing it.
            if (DateTimeOffset.HasValue || time.HasValue)
            {
                var existingOffsetDate = (DateTimeOffset ?? DateTime.UtcNow).Date;
                var dateTimeUtc = DateTime.SpecifyKind(existingOffsetDate, DateTimeKind.Utc);

                DateTimeOffset = dateTimeUtc.Add(time ?? TimeSpan.Zero);
            }

            PART_TimeInput.InsertMode = false;
        }
    }
}
