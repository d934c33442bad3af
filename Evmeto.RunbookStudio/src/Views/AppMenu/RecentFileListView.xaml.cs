/*
 * Shows the recent-file list by keeping the control's DataContext and its ViewModel property in
 * step and feeding the view model's RecentFiles into the RecentFileGroupsList items control.
 */
using System.Windows;
using System.Windows.Controls;
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.AppMenu
{
	/// <summary>
	/// Interaction logic for RecentFileListView.xaml
	/// </summary>
	public partial class RecentFileListView : UserControl, IViewFor<RecentFileListViewModel>
	{
		/// <inheritdoc />
		object IViewFor.ViewModel
		{
			get => ViewModel;
			set { ViewModel = (RecentFileListViewModel)value; }
		}

		/// <summary>
		/// Dependency property for <see cref="ViewModel"/>
		/// </summary>
		public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(RecentFileListViewModel), typeof(RecentFileListView));

		/// <inheritdoc />
		public RecentFileListView()
		{
			InitializeComponent();

			// A DataContext of any other type, or null, clears ViewModel because of the as cast;
			// setting the same value back through the binding below raises no further change, so
			// the two never loop.
			DataContextChanged += (s, e) => ViewModel = e.NewValue as RecentFileListViewModel;

			this.WhenAnyValue(x => x.ViewModel)
				.BindTo(this, x => x.DataContext);

			this.OneWayBind(ViewModel, vm => vm.RecentFiles, v => v.RecentFileGroupsList.ItemsSource);

			this.WhenActivated(d =>
			{
			});
		}

		/// <summary>Gets or sets the view model</summary>
		public RecentFileListViewModel ViewModel
		{
			get => (RecentFileListViewModel)GetValue(ViewModelProperty);
			set => SetValue(ViewModelProperty, value);
		}
	}
}
