/*
 * Dialog window for creating or editing a runbook parameter. DataContext and ViewModel are kept in
 * step in both directions. On activation, the window binds its title, each parameter field and the
 * dialog result to the view model, shows validation errors on the name and default value fields,
 * and links OK to the save command. Every binding is released through the activation disposal
 * callback.
 */
using FluentValidation.Results;
using Evmeto.RunbookStudio.Extensions;
using ReactiveUI;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using System.Windows;

namespace Evmeto.RunbookStudio.Views.Automation
{
    /// <summary>
    /// Interaction logic for AddOrUpdateRunbookParameterView
    /// </summary>
    public partial class AddOrUpdateRunbookParameterView : AddOrUpdateRunbookParameterViewBase
    {
        public AddOrUpdateRunbookParameterView()
        {
            InitializeComponent();

            // Cast throws if the DataContext is set to another type, while null passes through.
            // WPF raises DataContextChanged only when the value differs, so this and the BindTo
            // below don't loop.
            DataContextChanged += (sender, e) => ViewModel = (AddOrUpdateRunbookParameterViewModel)e.NewValue;

            // Keeps any owner already set and otherwise uses the application's main window.
            Owner = Owner ?? Application.Current.MainWindow;

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                // Title text depends on IsNew: "New Runbook Parameter" when true, otherwise
                // "Runbook Parameter".
                d(this.OneWayBind(ViewModel, vm => vm.IsNew, v => v.Title, x => x ? "New Runbook Parameter" : "Runbook Parameter"));

                d(this.Bind(ViewModel, x => x.ParameterName, v => v.ParameterName.Text));
                d(this.Bind(ViewModel, x => x.Description, v => v.Description.Text));
                d(this.Bind(ViewModel, x => x.ParameterType, v => v.ParameterType.SelectedItem));
                d(this.Bind(ViewModel, x => x.IsRequired, v => v.IsRequired.IsChecked));
                d(this.Bind(ViewModel, x => x.IsDefaultValueUsed, v => v.IsDefaultValueUsed.IsChecked));
                d(this.Bind(ViewModel, x => x.DefaultValue, v => v.DefaultValueField.Text));
                d(this.Bind(ViewModel, x => x.DialogResult, v => v.DialogResult));


                // Both fields read the same ValidationResult and are told apart by the property
                // name passed as the last argument.
                d(this.BindValidation(ViewModel, vm => vm.ValidationResult, v => v.ParameterName.ValidationResult, nameof(ViewModel.ParameterName)));
                d(this.BindValidation(ViewModel, vm => vm.ValidationResult, v => v.DefaultValueField.ValidationResult, nameof(ViewModel.DefaultValue)));
                // Only the Command property is set here, so the button's enabled state follows the
                // command's CanExecute.
                d(this.OneWayBind(ViewModel, x => x.SaveAndClose, v => v.Ok.Command));
            });
        }
    }

}
