/*
 * Renders job stream records from an observable cache into one rich-text document and colours each
 * entry by its stream type. The constructor subscribes to the cache sorted by creation time, keeps
 * only add and remove changes, and handles each change on the main thread. An added stream becomes
 * a text run appended to the last paragraph of the document body. A removal clears the whole body.
 * The subscription lives until Dispose.
 */
using DynamicData;
using DynamicData.Binding;
using Infragistics.Documents.RichText;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models;
using ReactiveUI;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public sealed class RunbookJobOutputViewModel : ReactiveObject, IRunbookJobOutputViewModel, IDisposable
    {
        private readonly IDisposable _cleanUp;
        private RichTextDocument _jobOutput;

        /// <summary>
        /// The five settings differ only in colour and all use 10-point Consolas; debug and verbose
        /// share the same colour, so the two look alike in the output.
        /// </summary>
        private static readonly CharacterSettings ErrorSettings = new CharacterSettings
        {
            Color = new ColorInfo(Colors.Red),
            FontSize = new Extent(10, ExtentUnitType.Points),
            FontSettings = new FontSettings { Ascii = "Consolas" }
        };

        private static readonly CharacterSettings WarningSettings = new CharacterSettings
        {
            Color = new ColorInfo(Colors.Orange),
            FontSize = new Extent(10, ExtentUnitType.Points),
            FontSettings = new FontSettings { Ascii = "Consolas" }
        };

        private static readonly CharacterSettings VerboseSettings = new CharacterSettings
        {
            Color = new ColorInfo(Colors.DodgerBlue),
            FontSize = new Extent(10, ExtentUnitType.Points),
            FontSettings = new FontSettings { Ascii = "Consolas" }
        };

        private static readonly CharacterSettings DebugSettings = new CharacterSettings
        {
            Color = new ColorInfo(Colors.DodgerBlue),
            FontSize = new Extent(10, ExtentUnitType.Points),
            FontSettings = new FontSettings { Ascii = "Consolas" }
        };

        /// <summary>
        /// The output colour comes from an application resource, read once when the type is first
        /// initialised, and falls back to black when the resource is absent.
        /// </summary>
        private static readonly CharacterSettings OutputSettings = new CharacterSettings
        {
            Color = new ColorInfo((Color?)Application.Current.TryFindResource("RichTextDocumentCharacterSettingsDefaultColor") ?? Colors.Black),
            FontSize = new Extent(10, ExtentUnitType.Points),
            FontSettings = new FontSettings { Ascii = "Consolas" }
        };

        public RunbookJobOutputViewModel(IObservableCache<RunbookJobStream, string> jobStreams)
        {
            EnsureThat.Ensure.Any.IsNotNull(jobStreams, nameof(jobStreams));

            _jobOutput = InitializeOutputDocument();
            // Updates, refreshes and moves are filtered out, so a change to an existing stream's
            // text is never reflected in the document; ObserveOnMainThread makes the document
            // edits run on the main thread.
            _cleanUp = jobStreams.Connect()
                                 .Sort(SortExpressionComparer<RunbookJobStream>.Ascending(x => x.CreateTime))
                                 .WhereReasonsAre(ChangeReason.Add, ChangeReason.Remove)
                                 .ObserveOnMainThread()
                                 .ForEachChange(OnOutputStreamsChanged)
                                 .Subscribe();
        }

        public void Dispose()
        {
            _cleanUp?.Dispose();
        }

        public RichTextDocument JobOutput
        {
            get => _jobOutput;
            set => this.RaiseAndSetIfChanged(ref _jobOutput, value);
        }

        private static RunNode CreateOutputItem(RunbookJobStream stream)
        {
            var run = new RunNode();
            // Trims the text and appends two line breaks so entries are separated by a blank line,
            // e.g. "  done \n" becomes "done" followed by two newlines.
            var line = new StringBuilder(stream.StreamText.Trim())
                .AppendLine()
                .AppendLine()
                .ToString();

            run.SetText(line);
            run.Settings = GetCharacterSettings(stream.StreamType);
            return run;
        }

        /// <summary>
        /// Any type not listed here, including Output, falls through to the default output
        /// settings.
        /// </summary>
        private static CharacterSettings GetCharacterSettings(JobStreamType streamType)
        {
            switch (streamType)
            {
                case JobStreamType.Error:
                    return ErrorSettings;

                case JobStreamType.Warning:
                    return WarningSettings;

                case JobStreamType.Debug:
                    return DebugSettings;

                case JobStreamType.Verbose:
                    return VerboseSettings;

                default:
                    return OutputSettings;
            }
        }

        /// <summary>
        /// The background is read from an application resource when each document is created, with
        /// white as the fallback.
        /// </summary>
        private static RichTextDocument InitializeOutputDocument()
        {
            var doc = new RichTextDocument();

            var documentSettings = doc.RootNode;
            documentSettings.Settings = new DocumentSettings
            {
                Background = ((Color?)Application.Current.TryFindResource("RichTextDocumentBackgroundColor")) ?? Colors.White
            };

            return doc;
        }
        private void OnOutputStreamsChanged(Change<RunbookJobStream, string> change)
        {
            // Removing any single stream clears the entire document rather than just its entry,
            // and this handler re-adds none of the remaining streams.
            if (change.Reason == ChangeReason.Remove)
            {
                ResetJobOutput();
                return;
            }

            var runNode = CreateOutputItem(change.Current);

            UpdateOutputDocument(runNode);
        }

        private void ResetJobOutput()
        {
            var docSpan = JobOutput.RootNode.Body.GetDocumentSpan();
            JobOutput.Delete(docSpan);
        }

        private void UpdateOutputDocument(NodeBase node)
        {
            // New runs always go into the last paragraph; one is created when the body has no
            // paragraph, as on the first add.
            var paragraph = JobOutput.RootNode.Body.ChildNodes.LastOrDefault(x => x is ParagraphNode);
            if (paragraph == null)
            {
                paragraph = new ParagraphNode();
                JobOutput.RootNode.Body.ChildNodes.Add(paragraph);
            }

            paragraph.ChildNodes.Add(node);
        }
    }
}
