/*
 * Shows the dialog for adding or updating a job schedule and wires its controls to
 * AddOrUpdateJobScheduleViewModel. The abstract base gives the XAML partial class a non-generic
 * parent. The constructor loads the markup first, then registers bindings that last only while the
 * window is active. The two-way DialogResult binding lets the view model end the dialog.
 */
using System.Reactive.Disposables;
using System.Windows.Controls;
using ReactiveUI;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.Automation;

namespace Evmeto.RunbookStudio.Views.Automation
{
    public abstract class AddOrUpdateJobScheduleViewBase : ReactiveWindow<AddOrUpdateJobScheduleViewModel>
    {
        protected AddOrUpdateJobScheduleViewBase()
        {
        }

    }

    /// <summary>
    /// Interaction logic for AddOrUpdateJobScheduleView.xaml
    /// </summary>
    public partial class AddOrUpdateJobScheduleView : AddOrUpdateJobScheduleViewBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AddOrUpdateJobScheduleView()
        {
            InitializeComponent();

            // Each binding goes to d so it is disposed when the window deactivates, and the lists
            // are bound before the selections that pick from them.
            this.WhenActivated(d =>
            {
                d(this.OneWayBind(ViewModel, vm => vm.Parameters, v => v.Parameters.ItemsSource));
                d(this.OneWayBind(ViewModel, vm => vm.Schedules, v => v.ScheduleField.ItemsSource));
                d(this.OneWayBind(ViewModel, vm => vm.Hosts, v => v.RunOnField.ItemsSource));

                // These keys match the ScheduleName and RunOn properties bound to SelectedItem
                // below, so renaming either property means updating its key.
                d(this.BindValidation(ViewModel, v => v.ScheduleField, "ScheduleName"));
                d(this.BindValidation(ViewModel, v => v.RunOnField, "RunOn"));

                d(this.Bind(ViewModel, vm => vm.ScheduleName, v => v.ScheduleField.SelectedItem));
                d(this.Bind(ViewModel, vm => vm.RunOn, v => v.RunOnField.SelectedItem));
                
                d(this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.OkButton));

                d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
            });
        }
    }
}
