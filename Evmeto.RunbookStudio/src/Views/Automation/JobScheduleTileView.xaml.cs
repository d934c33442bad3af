using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using Evmeto.RunbookStudio.ViewModels.Automation;

namespace Evmeto.RunbookStudio.Views.Automation
{
    /// <summary>
    /// Interaction logic for JobScheduleTileView.xaml
    /// </summary>
    public partial class JobScheduleTileView : UserControl, IViewFor<JobScheduleViewModel>
    {
        /// <summary>
        /// Shows one job schedule as a tile, with its name, next run time and Edit and Delete
        /// buttons bound to the view model.
        /// </summary>
        public JobScheduleTileView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                // Mirrors ViewModel into DataContext so XAML bindings see the same object; the
                // subscription ends on deactivation.
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.OneWayBind(ViewModel, vm => vm.ScheduleName, v => v.NameTextBlock.Text));
                // A null NextRun shows "Never"; other values use the invariant general format, so
                // the text does not follow the user's culture.
                d(this.OneWayBind(ViewModel, vm => vm.NextRun, v => v.NextRunTextBlock.Text, x => x?.ToString("G",System.Globalization.CultureInfo.InvariantCulture) ?? "Never"));
                d(this.BindCommand(ViewModel, vm => vm.Delete, v => v.DeleteButton));
                d(this.BindCommand(ViewModel, vm => vm.Update, v => v.EditButton));
            });

        }

        #region IViewFor<JobScheduleViewModel> Members

        /// <summary>
        /// Backing property so ViewModel can be set through XAML bindings and read by the
        /// ReactiveUI bindings below.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(JobScheduleViewModel), typeof(JobScheduleTileView));

        // Provide strongly typed accessor for the ViewModel
        public JobScheduleViewModel ViewModel
        {
            get { return (JobScheduleViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        // Provide non-strongly typed accessor. This is needed since XAML cannot bind
        // to generic types. Be defining this accessor, this class may be used as
        // the View for ViewModelType in XAML bindings.
        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = (JobScheduleViewModel)value; }
        }

        #endregion

    }
}
