/*
 * Hosts the script editor for a runbook and keeps its selection, zoom and document in step with
 * the view model. Each time a non-null view model arrives, the view sets itself as that view
 * model's View, so the view model can call back into it. ZoomLevel is bound in both directions,
 * while the script document only flows into the editor. Selection changes made in the editor are
 * written back to the view model as a start offset and a length.
 */
using Infragistics.Controls.Editors;
using Infragistics.Documents.Parsing;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Windows.Input;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    public partial class ScriptedRunbookView : ScriptedRunbookViewBase, IScriptedRunbookView
    {
        public ScriptedRunbookView()
        {
            InitializeComponent();

            DataContextChanged += (s, e) => ViewModel = e.NewValue as ScriptedRunbookViewModel;

            this.WhenActivated((CompositeDisposable cleanUp) =>
            {
                this.WhenAnyValue(x => x.ViewModel)
                    .WhereNotNull()
                    .Subscribe(viewModel => viewModel.View = this)
                    .DisposeWith(cleanUp);

                this.Bind(ViewModel, viewModel => viewModel.ZoomLevel, view => view.ContentEditor.ZoomLevel)
                    .DisposeWith(cleanUp);
                this.OneWayBind(ViewModel, viewModel => viewModel.Script, view => view.ContentEditor.Document)
                    .DisposeWith(cleanUp);
            });
        }

        /// <summary>
        /// The selection is first collapsed to offset 0 and then stretched from 0 to the current
        /// snapshot length, which covers the whole text.
        /// </summary>
        public void SelectAll()
        {
            ContentEditor.Focus();
            UpdateSelection(0, 0);
            UpdateSelection(0, ContentEditor.ActiveDocumentView.CurrentSnapshot.Length);
        }

        /// <summary>
        /// ViewModel has to be set before this runs, since both values are written to it without a
        /// null check.
        /// </summary>
        private void ContentEditor_OnSelectionChanged(object sender, SyntaxEditorSelectionChangedEventArgs e)
        {
            ViewModel.SelectionStart = (int)e.DocumentView.SelectionManager.SelectionStartNormalized;
            ViewModel.SelectionLength = e.DocumentView.SelectionManager.SelectionLength;
        }

        /// <summary>
        /// Turns a character offset and a length into snapshot points of the current snapshot, so
        /// start + length must not go past the snapshot length.
        /// </summary>
        private void UpdateSelection(int start, int length)
        {
            var snapshot = ContentEditor.ActiveDocumentView.CurrentSnapshot;

            TextLocation startLocation = snapshot.LocationFromOffset(start);
            TextLocation endLocation = snapshot.LocationFromOffset(start + length);

            var startSnapshotLocation = Infragistics.Documents.SnapshotPoint.FromTextLocation(startLocation, snapshot);
            var endSnapshotLocation = Infragistics.Documents.SnapshotPoint.FromTextLocation(endLocation, snapshot);

            ContentEditor.ActiveDocumentView.SelectionManager.SelectionStart = startSnapshotLocation;
            ContentEditor.ActiveDocumentView.SelectionManager.SelectionEnd = endSnapshotLocation;
        }

        /// <summary>
        /// A left-button press collapses the selection to the very start of the document.
        /// </summary>
        private void ContentEditor_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UpdateSelection(0, 0);
        }
    }
}
