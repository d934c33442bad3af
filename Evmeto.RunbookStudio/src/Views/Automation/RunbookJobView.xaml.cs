/*
 * Shows one runbook job in a window. On activation, the constructor binds the job's identifiers,
 * times, status, parameters, output streams and exception text from the view model into the
 * controls, and wires the stop, suspend, resume and refresh buttons to its commands. Every binding
 * is added to the activation's disposable, so all of them are torn down when the view deactivates.
 * When the window loads, the output viewer gets a placeholder rich text document, and closing the
 * window disposes the view model.
 */
using System.Windows;

using Evmeto.RunbookStudio.Converters;
using Evmeto.RunbookStudio.ViewModels.Automation;

using ReactiveUI;

using System.Linq;
using System.Reactive.Disposables;
using System.Windows.Controls;
using Infragistics.Documents.RichText;
using Evmeto.RunbookStudio.Helpers;

namespace Evmeto.RunbookStudio.Views.Automation
{
    /// <summary>
    /// Interaction logic for RunbookJobView.xaml
    /// </summary>
    public partial class RunbookJobView
    {
        public RunbookJobView()
        {
            InitializeComponent();

            ViewForMixins.WhenActivated(this, cleanUp =>
            {
                // Mirrors ViewModel into DataContext so XAML bindings see the same object, and
                // follows it if ViewModel is later replaced.
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.JobId, v => v.JobIdTextBlock.Text)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.RunbookName, v => v.RunbookTextBlock.Text)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.RunOn, v => v.RanOnTextBlock.Text)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.CreatedTime, v => v.CreatedTextBlock.Text, new DateTimeToStringConverter())
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.LastUpdateTime, v => v.LastUpdateTextBlock.Text, new DateTimeToStringConverter())
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.JobStatus, v => v.StatusTextBlock.Text)
                    .DisposeWith(cleanUp);

                // The null fills the conversion hint argument, so RunbookJobParameterConverter is
                // passed as the view-model-to-view converter that shapes the parameters for
                // DataSource.
                this.OneWayBind(ViewModel, vm => vm.Parameters, v => v.RunbookParameters.DataSource, null, new RunbookJobParameterConverter())
                    .DisposeWith(cleanUp);

                // The output and all-streams view models are handed to child views that render
                // them, rather than being bound to text.
                this.OneWayBind(ViewModel, vm => vm.RunbookOutput, v => v.OutputTab.ViewModel)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.AllStreams, v => v.AllLogsTab.ViewModel)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.ExceptionDetails, v => v.ExceptionTextBlock.Text)
                    .DisposeWith(cleanUp);

                // Each button's enabled state and click follow the command's CanExecute and
                // Execute.
                this.BindCommand(ViewModel, vm => vm.Stop, v => v.StopButton)
                    .DisposeWith(cleanUp);

                this.BindCommand(ViewModel, vm => vm.Suspend, v => v.SuspendButton)
                    .DisposeWith(cleanUp);

                this.BindCommand(ViewModel, vm => vm.Resume, v => v.ResumeButton)
                    .DisposeWith(cleanUp);

                this.BindCommand(ViewModel, vm => vm.Refresh, v => v.RefreshButton)
                    .DisposeWith(cleanUp);
            });
        }

        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Called on every selection change raised by the selector; the event arguments are not
            // read.
            ApplicationStatus.IsBusy();
        }

        private void RunbookJobView_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The text colour comes from the application resource when it holds a Color. A missing
            // resource or any other type makes the as-cast yield null, and the colour falls back
            // to black. Text is 10-point Consolas.
            var defaultCharacterSettings = new CharacterSettings
            {
                Color = new ColorInfo(Application.Current.TryFindResource("RichTextDocumentCharacterSettingsDefaultColor") as System.Windows.Media.Color? ?? System.Windows.Media.Colors.Black),
                FontSize = new Extent(10, ExtentUnitType.Point),
                FontSettings = new FontSettings
                {
                    Ascii = "Consolas"
                }
            };

            // The background resource is resolved the same way, falling back to white.
            var doc = new RichTextDocument
            {
                RootNode =
                {
                    Settings = new DocumentSettings()
                    {
                        Background =  Application.Current.TryFindResource("RichTextDocumentBackgroundColor") as System.Windows.Media.Color? ?? System.Windows.Media.Colors.White
                    }
                }
            };

            var defaultNode = new RunNode
            {
                Settings = defaultCharacterSettings
            };
            defaultNode.SetText("Output will be displayed when the job is completed. Click refresh to view current output from the job.");

            // The body may hold nodes that are not paragraphs, so append to the last paragraph
            // and add a paragraph only if there is none
            var lastParagraph = doc.RootNode.Body.ChildNodes.LastOrDefault(x => x is ParagraphNode);
            if (lastParagraph == null)
            {
                lastParagraph = new ParagraphNode() { };
                doc.RootNode.Body.ChildNodes.Add(lastParagraph);
            }

            lastParagraph.ChildNodes.Add(defaultNode);
            // Assigning the finished document replaces whatever DefaultOutput showed, and this
            // runs on each Loaded event.
            DefaultOutput.Document = doc;
        }

        private void RunbookJobView_OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Disposing on Closing releases the view model, and the null check covers a window
            // closed before a view model was assigned.
            ViewModel?.Dispose();
        }

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
