/*
 * Lists the view model's merge conflicts under a header built from ConflictCount. It wires the
 * Commit and Abort buttons to the CommitMerge and AbortMerge commands, and every binding is
 * disposed when the view deactivates.
 */
namespace Evmeto.RunbookStudio.Views.VersionControl
{
    using System.Reactive.Disposables;
    using System.Reactive.Linq;

    using ReactiveUI;

    using Evmeto.RunbookStudio.Converters;
    using Evmeto.RunbookStudio.ViewModels.VersionControl;

    /// <summary>
    /// Interaction logic for MergeConflictsView.xaml
    /// </summary>
    public partial class MergeConflictsView : ReactiveUserControl<MergeConflictsViewModel>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MergeConflictsView"/> class.
        /// </summary>
        public MergeConflictsView()
        {
            InitializeComponent();

            this.WhenActivated(cleanUp =>
            {
                this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(cleanUp);

                // Each ConflictCount change passes through FormatHeader, so the header follows the
                // current count.
                this.WhenAnyValue(x => x.ViewModel.ConflictCount)
                    .Select(FormatHeader)
                    .BindTo(this, x => x.HeaderTextBlock.Text)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.MergeConflicts, v => v.MergeConflictList.ItemsSource)
                    .DisposeWith(cleanUp);

                this.BindCommand(ViewModel, vm => vm.CommitMerge, v => v.CommitButton)
                    .DisposeWith(cleanUp);

                this.BindCommand(ViewModel, vm => vm.AbortMerge, v => v.AbortButton)
                    .DisposeWith(cleanUp);
            });
        }

        /// <summary>
        /// Chooses singular or plural wording: 0 gives "All conflicts resolved", 1 gives "1
        /// conflict to resolve", and 3 falls to the default case, giving "3 conflicts to resolve".
        /// </summary>
        private string FormatHeader(int conflictCount)
        {
            switch (conflictCount)
            {
                case 0: return "All conflicts resolved";
                case 1: return "1 conflict to resolve";
                default: return $"{conflictCount} conflicts to resolve";
            }
        }
    }
}
