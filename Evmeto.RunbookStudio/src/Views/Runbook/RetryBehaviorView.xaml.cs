/*
 * User control for editing a RetryBehaviorViewModel's loop settings and exit condition. It takes
 * its view model from DataContext and keeps controls and view model in step through
 * activation-scoped bindings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook
{
	/// <summary>
	/// Interaction logic for RetryBehaviorView
	/// </summary>
	public partial class RetryBehaviorView
	{

		public RetryBehaviorView()
		{
			InitializeComponent();
			// A DataContext set by the parent becomes the view model, and any other object type
			// yields null.
			DataContextChanged += (s, e) => ViewModel = e.NewValue as RetryBehaviorViewModel;

			this.WhenActivated(d =>
			{
				// With the handler above, this keeps DataContext and ViewModel equal whichever
				// side changes.
				d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

				// switch the exit condition text boxes to reflect the build mode
				d(this.OneWayBind(ViewModel, vm => vm.IsGraphicalCondition, v => v.ExitCondition.IsReadOnly));

				d(this.Bind(ViewModel, vm => vm.IsLoopEnabled, v => v.IsLoopEnabledButton.IsChecked));
				d(this.Bind(ViewModel, vm => vm.LoopDelayAmount, v => v.LoopDelayInput.Value));
				d(this.Bind(ViewModel, vm => vm.LoopDelayUnits, v => v.LoopDelayUnits.Text));
				d(this.Bind(ViewModel, vm => vm.CodeCondition, v => v.ExitCondition.Text));
				// BindCommand runs the command on click and enables the button only while the
				// command can execute.
				d(this.BindCommand(ViewModel, vm => vm.Reset, v => v.ResetButton));
				d(this.BindCommand(ViewModel, vm => vm.ShowConditionBuilder, v => v.ShowConditionBuilder));
			});
		}
	}

	/// <summary>
	/// Base class for the retry behavior view
	/// </summary>
	public abstract class RetryBehaviorViewBase : ReactiveUI.ReactiveUserControl<RetryBehaviorViewModel> { }
}
