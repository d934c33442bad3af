/*
 * Dialog window for adding a smart connection, with its fields bound to an
 * AddSmartConnectionViewModel. Bindings are created on activation and handed to the disposal
 * callback, so they are released on deactivation. The OK command and the dialog result come from
 * the view model.
 */
using System.Windows;
using System.Windows.Controls;
using Evmeto.RunbookStudio.Controls;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook
{
	/// <summary>
	/// Interaction logic for AddSmartConnectionView.xaml
	/// </summary>
	public partial class AddSmartConnectionView
	{
		public AddSmartConnectionView()
		{
			InitializeComponent();

			// Puts the cursor in the name box once the window has loaded.
			Loaded += (s, e) => NameBox.Focus();

			this.WhenActivated(d =>
			{
				// Mirrors the view model into DataContext so any XAML bindings resolve against it
				// too.
				d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
				d(this.BindValidation(ViewModel, vm => vm.ConnectionType, v => v.ConnectionTypeBox));
				d(this.BindValidation(ViewModel, vm => vm.Tenant, v => v.TenantBox));
				d(this.BindValidation(ViewModel, vm => vm.Name, v => v.NameBox));
				d(this.OneWayBind(ViewModel, vm => vm.ConnectionFields, v => v.ConnectionFieldsListBox.ItemsSource));
				d(this.OneWayBind(ViewModel, vm => vm.ConnectionTypes, v => v.ConnectionTypeBox.ItemsSource));
				d(this.OneWayBind(ViewModel, vm => vm.SaveAndClose, v => v.OkButton.Command));
				d(this.OneWayBind(ViewModel, vm => vm.Tenants, v => v.TenantBox.ItemsSource));
				// The converter turns false into a hidden type selector, so the type can't be
				// changed.
				d(this.OneWayBind(ViewModel, vm => vm.CanChangeConnectionType, v => v.ConnectionTypeBox.Visibility, vmToViewConverterOverride: new BooleanToVisibilityTypeConverter()));
				d(this.Bind(ViewModel, vm => vm.ConnectionType, v => v.ConnectionTypeBox.SelectedItem));
				d(this.Bind(ViewModel, vm => vm.Tenant, v => v.TenantBox.SelectedItem));
				d(this.Bind(ViewModel, vm => vm.Description, v => v.DescriptionBox.Text));
				// Two-way, so the view model can set the window's result to end the dialog.
				d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
				d(this.Bind(ViewModel, vm => vm.Name, v => v.NameBox.Text));
			});
		}
	}

	/// <summary>
	/// Defines the XAML Base Class for the Add Smart Connection Window
	/// </summary>
	public abstract class AddSmartConnectionViewBase : ReactiveWindow<AddSmartConnectionViewModel>
	{
	}
}
