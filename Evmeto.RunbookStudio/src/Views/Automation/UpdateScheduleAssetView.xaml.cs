/*
 * Backs a schedule edit dialog: name and expiration are read-only displays, enabled state and
 * description are edited two-way, and the OK button runs the view model's save command.
 */
using System.Reactive.Disposables;
using ReactiveUI;

using Evmeto.RunbookStudio.ViewModels.Automation;

namespace Evmeto.RunbookStudio.Views.Automation
{
    /// <summary>
    /// Interaction logic for UpdateScheduleAssetView.xaml
    /// </summary>
    public partial class UpdateScheduleAssetView : ReactiveWindow<UpdateScheduleAssetViewModel>
    {
        public UpdateScheduleAssetView()
        {
            InitializeComponent();
            this.WhenActivated(
                cleanUp =>
                {
                    this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(cleanUp);
                    this.OneWayBind(this.ViewModel, vm => vm.ScheduleName, v => v.NameField.Text).DisposeWith(cleanUp);
                    // The nullable expiration is shown in local time using the current culture's
                    // general date and long time format, and null gives an empty field.
                    this.OneWayBind(this.ViewModel, vm => vm.ExpirationDate, v => v.ExpirationField.Text, x => x?.ToLocalTime().ToString("G") ?? string.Empty).DisposeWith(cleanUp);
                    this.Bind(this.ViewModel, vm => vm.IsEnabled, v => v.IsEnabledButton.IsChecked).DisposeWith(cleanUp);
                    this.Bind(this.ViewModel, vm => vm.Description, v => v.DescriptionField.Text).DisposeWith(cleanUp);

                    // A one-way bind to Command, so the button enables and disables with the
                    // command's CanExecute.
                    this.OneWayBind(this.ViewModel, vm => vm.SaveAndClose, v => v.OkButtion.Command).DisposeWith(cleanUp);
                    this.Bind(this.ViewModel, vm => vm.DialogResult, v => v.DialogResult).DisposeWith(cleanUp);
                }
                );
        }
    }
}
