/*
 * Keeps an int array of selected days in step with the ToggleButtons found under this control,
 * each of which carries its day number in Tag. Setting SelectedDays from outside re-checks the
 * toggles, and checking a toggle rebuilds SelectedDays from every checked toggle. That rebuild
 * fires SelectedDaysChanged again, which writes back the same IsChecked values the toggles already
 * hold.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Evmeto.RunbookStudio.Extensions;

namespace Evmeto.RunbookStudio.Controls
{
    /// <summary>
    /// Interaction logic for DaysOfMonthSelector.xaml
    /// </summary>
    public partial class DaysOfMonthSelector : UserControl
    {
        public static readonly DependencyProperty SelectedDaysProperty =
            DependencyProperty.Register(nameof(SelectedDays), typeof(int[]), typeof(DaysOfMonthSelector),
                new PropertyMetadata(SelectedDaysChanged));

        public DaysOfMonthSelector()
        {
            InitializeComponent();

            LayoutRoot.DataContext = this;
        }

        public int[] SelectedDays
        {
            get { return (int[])GetValue(SelectedDaysProperty); }
            set { SetValue(SelectedDaysProperty, value); }
        }

        private static void SelectedDaysChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is DaysOfMonthSelector control))
            {
                return;
            }

            var days = control.SelectedDays;

            // Only toggles with a non-null Tag are visited, and each Tag is unboxed as int, so it
            // must hold an int. A null SelectedDays unchecks all of them.
            var toggles = control.FindChildren<ToggleButton>(x => x.Tag != null);
            foreach (var toggle in toggles)
            {
                var value = (int)toggle.Tag;
                toggle.IsChecked = days != null && days.Contains(value);
            }
        }

        private void OnDayChecked(object sender, RoutedEventArgs e)
        {
            // Every checked toggle found here is cast to int through Cast, so a checked
            // ToggleButton without an int Tag would fail the rebuild.
            var toggles = this.FindChildren<ToggleButton>(x => x.IsChecked ?? false);
            SelectedDays = toggles.Select(x => x.Tag).Cast<int>().ToArray();
        }
    }
}
