/*
 * Lets a user run a test job of a runbook, control it (start, stop, suspend, resume, view last
 * test, refresh streams) and watch its parameters, output and streams. On activation, the view
 * model's values and commands are bound to the window's controls, and two static helpers turn the
 * job status into a message and a colour. Window placement is restored from user options when the
 * window's source is initialized and saved back on closing, when the view model is also disposed.
 * On load, the default output pane gets a rich-text document holding a placeholder message.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Subjects;
using System.Windows;
using Infragistics.Documents.RichText;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Converters;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.ViewModels.Automation;
using ReactiveUI;
using Splat;
using Brushes = System.Windows.Media.Brushes;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;
using ColorInfo = Infragistics.Documents.RichText.ColorInfo;
using Extent = Infragistics.Documents.RichText.Extent;
using ExtentUnitType = Infragistics.Documents.RichText.ExtentUnitType;
using FontSettings = Infragistics.Documents.RichText.FontSettings;
using TabControl = System.Windows.Controls.TabControl;

namespace Evmeto.RunbookStudio.Views.Automation
{
    public partial class RunbookTestJobView : ReactiveWindow<RunbookTestJobViewModel>
    {
        public RunbookTestJobView()
        {
            InitializeComponent();

            // Each binding handed to d is disposed when the window deactivates, so re-activation
            // does not stack duplicate bindings.
            this.WhenActivated(d =>
            {
                // DataContext tracks ViewModel so XAML bindings see the same object as these code
                // bindings, including when ViewModel is replaced.
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                d(this.OneWayBind(ViewModel,
                                  vm => vm.RunbookName,
                                  v => v.Title,
                                  x => "Test '" + x + "'"));

                // The null fills the conversion-function slot, so the RunbookJobParameterConverter
                // instance does the conversion of Parameters into the grid's data source.
                d(this.OneWayBind(ViewModel,
                                  vm => vm.Parameters,
                                  v => v.RunbookParameters.DataSource,
                                  null,
                                  new RunbookJobParameterConverter()));

                d(this.OneWayBind(ViewModel,
                                  vm => vm.RunbookOutput,
                                  v => v.RunbookOutput.ViewModel));

                d(this.OneWayBind(ViewModel,
                                  vm => vm.AllStreams,
                                  v => v.JobStreams.ViewModel));

                d(this.OneWayBind(ViewModel,
                                  vm => vm.Hosts,
                                  v => v.RunOn.ItemsSource));

                d(this.BindCommand(ViewModel,
                                   vm => vm.StartJob,
                                   v => v.StartButton));

                d(this.BindCommand(ViewModel,
                                   vm => vm.ViewLastTest,
                                   v => v.ViewLastTestButton));

                d(this.BindCommand(ViewModel,
                                   vm => vm.RefreshStreams,
                                   v => v.RefreshJobStreamsButton));

                d(this.BindCommand(ViewModel,
                                   vm => vm.StopJob,
                                   v => v.StopButton));

                d(this.BindCommand(ViewModel,
                                   vm => vm.SuspendJob,
                                   v => v.SuspendButton));

                d(this.BindCommand(ViewModel,
                                   vm => vm.ResumeJob,
                                   v => v.ResumeButton));

                // This is the only two-way binding here: picking a host in RunOn writes it back to
                // the view model's RunOn.
                d(this.Bind(ViewModel,
                            vm => vm.RunOn,
                            v => v.RunOn.SelectedItem));

                d(this.OneWayBind(ViewModel,
                                  vm => vm.Status,
                                  v => v.JobStatusText.Text,
                                  StatusMessage));

                // Status feeds two bindings, one for the text and one for the colour, so both
                // change together.
                d(this.OneWayBind(ViewModel,
                                  vm => vm.Status,
                                  v => v.JobStatusText.Foreground,
                                  JobStatusBrush));
            });
        }

        /// <summary>
        /// A null status, or any value not listed below, falls through to default and shows
        /// DimGray.
        /// </summary>
        private static SolidColorBrush JobStatusBrush(JobStatus? jobStatus)
        {
            switch (jobStatus)
            {
                // Stopped counts as a normal end here; only Failed is shown red.
                case JobStatus.Completed:
                case JobStatus.New:
                case JobStatus.Activating:
                case JobStatus.Running:
                case JobStatus.Stopped:
                case JobStatus.Submitted:
                case JobStatus.Blocked:
                    return Brushes.Green;


                case JobStatus.Failed:
                    return Brushes.Red;

                default:
                    return Brushes.DimGray;
            }
        }

        private static string StatusMessage(JobStatus? jobStatus)
        {
            // A null status yields an empty string, so the status text is cleared rather than
            // showing a stale value.
            return jobStatus?.GetDescription() ?? string.Empty;
        }

        private void TestJobView_OnClosing(object sender, CancelEventArgs e)
        {
            // Placement is saved before the view model is disposed; the null check covers a window
            // closed before a view model was assigned.
            Locator.Current.GetService<IUserOptions>().TestRunnerPlacement = WindowPlacement.GetPlacement(this);
            ViewModel?.Dispose();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void TestJobView_OnSourceInitialized(object sender, System.EventArgs e)
        {
            IUserOptions userOptions = Locator.Current.GetService<IUserOptions>();
            // SourceInitialized is raised once the window handle exists, before the window is
            // first shown, so the saved placement is applied at that point.
            WindowPlacement.SetPlacement(this, userOptions.TestRunnerPlacement);
        }

        private void Selector_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Every selection change calls ApplicationStatus.IsBusy; the sender and event
            // arguments are not used.
            ApplicationStatus.IsBusy();
        }

        private void RunbookTestJobView_OnLoaded(object sender, RoutedEventArgs e)
        {
            // When the resource is missing, TryFindResource returns null and the background falls
            // back to white; a resource of a type other than Color would make the cast throw.
            RichTextDocument document = new RichTextDocument()
            {
                RootNode =
                {
                    Settings = new DocumentSettings()
                    {
                        Background = (ColorInfo)((System.Windows.Media.Color?)System.Windows.Application.Current.TryFindResource("RichTextDocumentBackgroundColor") ?? System.Windows.Media.Colors.White)
                    }
                }
            };

            // The text colour uses the same lookup and fallback rule as the background, with black
            // as the fallback, in 10-point Consolas.
            RunNode placeholderRun = new RunNode()
            {
                Settings = new CharacterSettings()
                {
                    Color = new ColorInfo((System.Windows.Media.Color?)System.Windows.Application.Current.TryFindResource("RichTextDocumentCharacterSettingsDefaultColor") ??  System.Windows.Media.Colors.Black),
                    FontSize = new Extent(10, ExtentUnitType.Point),
                    FontSettings = new FontSettings() { Ascii = (RichTextFont)"Consolas" }
                }
            };
            placeholderRun.SetText("Output will be displayed when the job is completed. Click refresh to view current output from the job.");

            // The last paragraph in the body is reused if the new document already has one;
            // otherwise a paragraph is created and added so the run has a parent.
            NodeBase paragraph = document.RootNode.Body.ChildNodes.LastOrDefault(x => x is ParagraphNode);
            if (paragraph == null)
            {
                paragraph = new ParagraphNode();
                document.RootNode.Body.ChildNodes.Add(paragraph);
            }

            paragraph.ChildNodes.Add(placeholderRun);
            // The document is assigned only after it is fully built, so the pane receives it
            // complete with the placeholder paragraph.
            DefaultOutput.Document = document;
        }
    }
}
