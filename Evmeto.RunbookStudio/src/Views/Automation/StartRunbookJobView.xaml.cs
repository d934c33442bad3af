/*
 * Connects a start-runbook-job dialog to its view model while the window is active: parameters and
 * run-on options flow one way into lists, the run-on selection and dialog result bind both ways,
 * and OK runs SaveAndClose. Every binding is disposed with the activation.
 */
using System.Reactive.Disposables;
using System.Windows;
using Evmeto.RunbookStudio.ViewModels.Automation;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Automation
{
	public partial class StartRunbookJobView : ReactiveWindow<StartRunbookJobViewModel>
	{
		public StartRunbookJobView()
		{
			InitializeComponent();

			this.WhenActivated( cleanUp =>
			{
				this.WhenAnyValue( x => x.ViewModel ).BindTo( this, x => x.DataContext ).DisposeWith( cleanUp );
				this.OneWayBind( ViewModel, vm => vm.Parameters, v => v.Parameters.ItemsSource ).DisposeWith( cleanUp );

				this.OneWayBind( ViewModel, vm => vm.RunOnOptions, v => v.RunOn.ItemsSource ).DisposeWith( cleanUp );

				// ParameterCount makes exactly one of the two panels visible: a count of 0 shows
				// NoParametersPanel and collapses ParametersPanel, and any other count reverses
				// that.
				this.OneWayBind( ViewModel, vm => vm.ParameterCount, v => v.ParametersPanel.Visibility, x => x == 0 ? Visibility.Collapsed : Visibility.Visible ).DisposeWith( cleanUp );
				this.OneWayBind( ViewModel, vm => vm.ParameterCount, v => v.NoParametersPanel.Visibility, x => x == 0 ? Visibility.Visible : Visibility.Collapsed ).DisposeWith( cleanUp );

				this.BindCommand( ViewModel, vm => vm.SaveAndClose, v => v.OkButton ).DisposeWith( cleanUp );

				this.Bind( this.ViewModel, vm => vm.RunOn, v => v.RunOn.SelectedItem ).DisposeWith( cleanUp );
				this.Bind( this.ViewModel, vm => vm.DialogResult, v => v.DialogResult).DisposeWith(cleanUp);
			} );
		}
	}
}
