/*
 * Binds a job's stream list and four stream-kind toggle buttons (output, verbose, error, warning)
 * to a RunbookJobStreamsViewModel. Each toggle is two-way bound to its view model Show flag. It is
 * collapsed while that kind's count is zero, and its label is built from the count and the flag
 * together. Double-clicking a row runs that stream's details command. Bindings are created when
 * the view activates, and those added to cleanUp are released when it deactivates.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Evmeto.RunbookStudio.ViewModels.Automation;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Automation
{
    /// <summary>
    /// Interaction logic for RunbookJobStreamsView.xaml
    /// </summary>
    public partial class RunbookJobStreamsView : ReactiveUserControl<RunbookJobStreamsViewModel>
    {
        public RunbookJobStreamsView()
        {
            InitializeComponent();

            // Everything registered here is tied to the activation lifetime; items added with
            // DisposeWith(cleanUp) are dropped on deactivation, so bindings do not outlive the
            // view.
            this.WhenActivated(cleanUp =>
            {
                // Setting DataContext to the ViewModel lets bindings declared in the XAML resolve
                // against the same view model these code bindings use.
                this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(cleanUp);
                this.OneWayBind(ViewModel, vm => vm.JobStreams, v => v.JobStreams.DataSource).DisposeWith(cleanUp);
                // Two-way: clicking the toggle writes the Show flag, and changes to the flag in
                // the view model update IsChecked.
                this.Bind(ViewModel, vm => vm.ShowOutputStreams, v => v.ShowOutputStreamsButton.IsChecked).DisposeWith(cleanUp);
                this.Bind(ViewModel, vm => vm.ShowVerboseStreams, v => v.ShowVerboseStreamsButton.IsChecked).DisposeWith(cleanUp);
                this.Bind(ViewModel, vm => vm.ShowErrorStreams, v => v.ShowErrorStreamsButton.IsChecked).DisposeWith(cleanUp);
                this.Bind(ViewModel, vm => vm.ShowWarningStreams, v => v.ShowWarningStreamsButton.IsChecked).DisposeWith(cleanUp);

                // The converter collapses the button only when the count is exactly zero, so
                // stream kinds the job never produced take no space.
                this.OneWayBind(ViewModel, vm => vm.OutputCount, v => v.ShowOutputStreamsButton.Visibility, x => x == 0 ? Visibility.Collapsed : Visibility.Visible).DisposeWith(cleanUp);
                this.OneWayBind(ViewModel, vm => vm.VerboseCount, v => v.ShowVerboseStreamsButton.Visibility, x => x == 0 ? Visibility.Collapsed : Visibility.Visible).DisposeWith(cleanUp);
                this.OneWayBind(ViewModel, vm => vm.WarningCount, v => v.ShowWarningStreamsButton.Visibility, x => x == 0 ? Visibility.Collapsed : Visibility.Visible).DisposeWith(cleanUp);
                this.OneWayBind(ViewModel, vm => vm.ErrorCount, v => v.ShowErrorStreamsButton.Visibility, x => x == 0 ? Visibility.Collapsed : Visibility.Visible).DisposeWith(cleanUp);

                // We want to show the button as "off" if the count is 0 (its hidden anyway) and also
                // if we're not showing that type of message. Otherwise, show the count.
                this.WhenAnyValue(x => x.ViewModel.ErrorCount, x => x.ViewModel.ShowErrorStreams,
                        (count, showing) =>
                        {
                            // The label reflects both inputs: for count 3, showing true gives "3
                            // Errors" and showing false gives "0 of 3 Errors"; count 0 gives "0
                            // Errors" whatever the flag.
                            switch (count)
                            {
                                case 0:
                                    return "0 Errors";
                                // A count of one takes the singular noun, so "1 Error" or "0 of 1
                                // Error".
                                case 1:
                                    return showing ? "1 Error" : "0 of 1 Error";
                                default:
                                    return showing ? $"{count} Errors" : $"0 of {count} Errors";
                            }
                        })
                    .BindTo(this, x => x.ShowErrorStreamsButton.Text);

                // Same count and flag rules as the error label, worded for output streams.
                this.WhenAnyValue(x => x.ViewModel.OutputCount, x => x.ViewModel.ShowOutputStreams,
                        (count, showing) =>
                        {
                            switch (count)
                            {
                                case 0:
                                    return "0 Outputs";
                                case 1:
                                    return showing ? "1 Output" : "0 of 1 Output";
                                default:
                                    return showing ? $"{count} Outputs" : $"0 of {count} Outputs";
                            }
                        })
                    .BindTo(this, x => x.ShowOutputStreamsButton.Text);

                this.WhenAnyValue(x => x.ViewModel.WarningCount, x => x.ViewModel.ShowWarningStreams,
                        (count, showing) =>
                        {
                            switch (count)
                            {
                                case 0:
                                    return "0 Warnings";
                                case 1:
                                    return showing ? "1 Warning" : "0 of 1 Warning";
                                default:
                                    return showing ? $"{count} Warnings" : $"0 of {count} Warnings";
                            }
                        })
                    .BindTo(this, x => x.ShowWarningStreamsButton.Text);

                // "Verbose" has no plural form, so one conditional covers every count, for example
                // count 4 and not showing gives "0 of 4 Verbose".
                this.WhenAnyValue(x => x.ViewModel.VerboseCount, x => x.ViewModel.ShowVerboseStreams,
                        (count, showing) =>
                        {
                            return count == 0 ? "0 Verbose" : showing ? $"{count} Verbose" : $"0 of {count} Verbose";
                        })
                    .BindTo(this, x => x.ShowVerboseStreamsButton.Text);
            });

        }

        /// <summary>
        /// Opens details for the row under the double-click.
        /// </summary>
        private void JobStreams_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Does nothing when there is no active item or it is not an IJobStreamViewModel.
            if (JobStreams.ActiveDataItem is IJobStreamViewModel stream)
            {
                // ReactiveCommand.Execute returns a cold observable, so the Subscribe call is what
                // actually runs the command.
                stream.ShowStreamDetails.Execute().Subscribe();
            }
        }
    }
}
