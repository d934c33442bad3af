/*
 * Renders one recent-file entry. Once the control is activated, it binds the entry's path, name,
 * type icon and last-opened time to text, tooltips and an image, and wires the menu buttons to the
 * view model's commands. It also keeps the pin toggle in two-way sync with IsPinned. Each binding
 * is handed to the activation disposable, so it is torn down when the view deactivates. The static
 * helpers turn a runbook type into an icon, and the menu click handler replays the main button's
 * click.
 */
using System;
using System.Globalization;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.AppMenu
{
	/// <summary>
	/// Interaction logic for RecentFileView.xaml
	/// </summary>
	public partial class RecentFileView : UserControl, IViewFor<RecentFileViewModel>
	{
		/// <inheritdoc />
		object IViewFor.ViewModel
		{
			get => ViewModel;
			set { ViewModel = (RecentFileViewModel)value; }
		}

		/// <summary>
		/// Dependency property for <see cref="ViewModel"/>
		/// </summary>
		public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(RecentFileViewModel), typeof(RecentFileView));

		/// <inheritdoc />
		public RecentFileView()
		{
			InitializeComponent();

			// Any DataContext that is not a RecentFileViewModel sets ViewModel to null.
			DataContextChanged += (s, e) => ViewModel = e.NewValue as RecentFileViewModel;

			this.WhenActivated(d =>
			{
				d(this.WhenAnyValue(x => x.ViewModel)
					.BindTo(this, x => x.DataContext));

				d(this.OneWayBind(ViewModel, vm => vm.FilePath, v => v.RunbookTypeImage.ToolTip));
				d(this.OneWayBind(ViewModel, vm => vm.FilePath, v => v.FilePathText.ToolTip));
				d(this.OneWayBind(ViewModel, vm => vm.FilePath, v => v.NameText.ToolTip));

				// GetImageSource converts the type to a bitmap, or to no image for a type without
				// an icon.
				d(this.OneWayBind(ViewModel, vm => vm.RunbookType, v => v.RunbookTypeImage.Source, GetImageSource));

				d(this.OneWayBind(ViewModel, vm => vm.Name, v => v.NameText.Text));
				d(this.OneWayBind(ViewModel, vm => vm.FilePath, v => v.FilePathText.Text));
				// LastOpened can be null, which gives empty text; otherwise the invariant culture
				// gives a 12-hour clock, so a time of 14:05 shows as 2:05 PM after the date.
				d(this.OneWayBind(ViewModel, vm => vm.LastOpened, v => v.LastOpenedText.Text, x => x?.ToString("yyyy-MM-dd h:mm tt", CultureInfo.InvariantCulture)));

				d(this.BindCommand(ViewModel, vm => vm.Open, v => v.MenuButton));
				d(this.BindCommand(ViewModel, vm => vm.CopyPathToClipboard, v => v.CopyPathMenuItem));
				d(this.BindCommand(ViewModel, vm => vm.OpenFileLocation, v => v.OpenLocationMenuItem));
				d(this.BindCommand(ViewModel, vm => vm.RemoveFromList, v => v.RemoveMenuItem));
				d(this.BindCommand(ViewModel, vm => vm.ClearUnpinned, v => v.ClearUnpinnedMenuItem));
				// This binding is two-way, so toggling PinButton writes IsPinned and a change to
				// IsPinned updates the button.
				d(this.Bind(ViewModel, vm => vm.IsPinned, v => v.PinButton.IsChecked));
			});
		}

		/// <summary>Gets or sets the view model</summary>
		public RecentFileViewModel ViewModel
		{
			get => (RecentFileViewModel)GetValue(ViewModelProperty);
			set => SetValue(ViewModelProperty, value);
		}

		internal static ImageSource GetImageSource(RunbookType runbookType)
		{
			var imageSourceUrl = GetRunbookTypeImageUrl(runbookType);
			return imageSourceUrl == null ? null : new BitmapImage(imageSourceUrl);
		}

		/// <summary>
		/// Maps each type to a pack URI relative to the RunbookStudio assembly's Images resources.
		/// PowerShell and PowerShell7 share one icon, Python3 and Python2 both use the Python2
		/// icon, and any other value yields null.
		/// </summary>
		private static Uri GetRunbookTypeImageUrl(RunbookType runbookType)
		{
			switch (runbookType)
			{
				case RunbookType.GraphPowerShell:
					return new Uri("/RunbookStudio;component/Images/GraphPowerShell_32x32.png", UriKind.Relative);
				case RunbookType.PowerShell:
				case RunbookType.PowerShell7:
					return new Uri("/RunbookStudio;component/Images/PowerShell_32x32.png", UriKind.Relative);
				case RunbookType.PowerShellWorkflow:
					return new Uri("/RunbookStudio;component/Images/PowerShellWorkflow_32x32.png", UriKind.Relative);
				case RunbookType.GraphPowerShellWorkflow:
					return new Uri("/RunbookStudio;component/Images/GraphPowerShellWorkflow_32x32.png", UriKind.Relative);
				case RunbookType.Python3:
				case RunbookType.Python2:
					return new Uri("/RunbookStudio;component/Images/Python2_32x32.png", UriKind.Relative);
				default:
					return null;
			}
		}

		private void XamMenuItem_OnClick(object sender, EventArgs e)
		{
			// Raising the button's click runs its click handlers, and its bound command is then run
			// so the context menu's Open acts like a normal click.
			MenuButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
			// The command is read after the event is raised; if there is no command, or its
			// CanExecute is false for the button's parameter, nothing more happens.
			var command = MenuButton.Command;
			if (command != null && command.CanExecute(MenuButton.CommandParameter))
			{
				command.Execute(MenuButton.CommandParameter);
			}
		}
	}
}
