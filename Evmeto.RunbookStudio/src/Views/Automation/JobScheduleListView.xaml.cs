/*
 * Shows the job schedules in a list and passes double-click and keyboard actions on the selected
 * entry to that entry's own commands. ViewModel and DataContext are kept in step in both
 * directions. An inherited DataContext sets ViewModel, and on activation ViewModel is written back
 * to DataContext. Selection is bound both ways to SelectedItem, which is what the event handlers
 * read. A double-click or the Return key runs the selected item's Update command, and the Delete
 * key runs its Delete command.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Evmeto.RunbookStudio.ViewModels.Automation;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;
using Evmeto.RunbookStudio.Extensions;

namespace Evmeto.RunbookStudio.Views.Automation
{
    /// <summary>Interaction logic for JobScheduleListView.xaml</summary>
    public partial class JobScheduleListView : IViewFor<IJobScheduleListViewModel>
    {
        /// <summary/>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel", typeof(IJobScheduleListViewModel), typeof(JobScheduleListView));

        /// <summary/>
        public JobScheduleListView()
        {
            InitializeComponent();

            DataContextChanged += (s, e) =>
            {
                // The "as" cast turns a DataContext of any other type into a null ViewModel rather
                // than throwing.
                ViewModel = e.NewValue as IJobScheduleListViewModel;
            };

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                d(this.OneWayBind(ViewModel, vm => vm.JobSchedules, v => v.JobScheduleList.ItemsSource));
                // This two-way binding keeps ViewModel.SelectedItem matching the list selection,
                // so the handlers below act on the row the user picked.
                d(this.Bind(ViewModel, vm => vm.SelectedItem, v => v.JobScheduleList.SelectedItem));
                d(this.BindCommand(ViewModel, vm => vm.NewSchedule, v => v.NewScheduleButton));
            });
        }

        /// <summary>
        /// The non-generic interface member casts its value. A non-null value of the wrong type
        /// throws InvalidCastException, while null passes through.
        /// </summary>
        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = (IJobScheduleListViewModel)value; }
        }

        /// <inheritdoc/>
        public IJobScheduleListViewModel ViewModel
        {
            get { return (IJobScheduleListViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        void JobScheduleList_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var item = ViewModel.SelectedItem;
            if (item != null)
            {
                // Observable.Return emits one Unit, so InvokeCommand tries Update exactly once,
                // subject to the command's current ability to execute.
                Observable.Return(Unit.Default).InvokeCommand(item, x => x.Update);
            }
        }

        void JobScheduleList_OnKeyDown(object sender, KeyEventArgs e)
        {
            var item = ViewModel.SelectedItem;
            // With nothing selected, every key is ignored.
            if (item == null)
            {
                return;
            }

            // Keys other than Return and Delete do nothing here. e.Handled is never set, so the
            // list still receives every key.
            switch (e.Key)
            {
                case Key.Return:
                    Observable.Return(Unit.Default).InvokeCommand(item, x => x.Update);
                    break;
                case Key.Delete:
                    Observable.Return(Unit.Default).InvokeCommand(item, x => x.Delete);
                    break;
            }
        }
    }
}
