/*
 * Shows a smart module's licence in a dialog window. On activation it binds the module name,
 * licence type and expiry to text, shows either the subscription list or the tenant list according
 * to the licence type, and lets the OK button run the view model's Close command. DialogResult is
 * bound both ways, so the view model can set the window's result.
 */
using System.Reactive.Disposables;
using System.Windows;
using Evmeto.RunbookStudio.Models.Licensing;
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.AppMenu
{
	/// <summary>
	/// Interaction logic for SmartModuleLicenseView.xaml
	/// </summary>
	public partial class SmartModuleLicenseView : Window, IViewFor<SmartModuleLicenseViewModel>
	{
		/// <inheritdoc />
		object IViewFor.ViewModel
		{
			get => ViewModel;
			set { ViewModel = (SmartModuleLicenseViewModel)value; }
		}

		/// <summary>
		/// Dependency property for <see cref="ViewModel"/>
		/// </summary>
		public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(SmartModuleLicenseViewModel), typeof(SmartModuleLicenseView));

		/// <inheritdoc />
		public SmartModuleLicenseView()
		{
			InitializeComponent();

			DataContextChanged += (s, e) => ViewModel = e.NewValue as SmartModuleLicenseViewModel;

			this.WhenActivated(d =>
			{
				d(this.WhenAnyValue(x => x.ViewModel)
					.BindTo(this, x => x.DataContext));

				d(this.OneWayBind(ViewModel, x => x.ModuleName, v => v.ModuleNameText.Text));
				d(this.OneWayBind(ViewModel, x => x.LicenceType, v => v.LicenseTypeText.Text));
				d(this.OneWayBind(ViewModel, x => x.ExpiryDate, v => v.ExpireDateText.Text));

				// A Subscription licence shows only the subscriptions panel and a Tenant licence
				// only the tenants panel; any other type collapses both.
				d(this.OneWayBind(ViewModel, x => x.LicenceType, v => v.SubscriptionsPanel.Visibility, x => x == SmartModuleLicenseType.Subscription ? Visibility.Visible : Visibility.Collapsed));
				d(this.OneWayBind(ViewModel, x => x.LicenceType, v => v.TenantsPanel.Visibility, x => x == SmartModuleLicenseType.Tenant ? Visibility.Visible : Visibility.Collapsed));
				d(this.OneWayBind(ViewModel, x => x.Subscriptions, v => v.SubscriptionsList.ItemsSource));
				d(this.OneWayBind(ViewModel, x => x.Tenants, v => v.TenantList.ItemsSource));

				d(this.BindCommand(ViewModel, x => x.Close, v => v.OkButton));
				// In WPF, assigning a Window's DialogResult closes a window opened with
				// ShowDialog.
				d(this.Bind(ViewModel, x => x.DialogResult, v => v.DialogResult));
			});
		}

		/// <summary>Gets or sets the view model</summary>
		public SmartModuleLicenseViewModel ViewModel
		{
			get => (SmartModuleLicenseViewModel)GetValue(ViewModelProperty);
			set => SetValue(ViewModelProperty, value);
		}
	}
}
