using System;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using EnsureThat;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.ViewModels;
using ReactiveUI;

namespace Evmeto.RunbookStudio.VersionControl
{
    /// <summary>
    /// The shell's left pane: the cloud tree, the toolbox, the active repository, its file changes
    /// and its merge conflicts, one panel shown at a time.
    /// </summary>
    public sealed class ExplorerViewModel : ReactiveObject, IExplorerViewModel
    {
        private readonly IGroupViewModel _activeRepository;
        private readonly IGroupViewModel _fileChanges;
        private readonly IGroupViewModel _mergeConflicts;
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();

        private int _selectedIndex;

        public ExplorerViewModel(IMessageService messageService, IViewModelFactory viewModelFactory)
        {
            Ensure.Any.IsNotNull(messageService, nameof(messageService));
            Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

            _activeRepository = viewModelFactory.CreateActiveRepositoryViewModel();
            _fileChanges = viewModelFactory.CreateFileChangesViewModel();
            _mergeConflicts = viewModelFactory.CreateMergeConflictsViewModel();

            var panels = new ObservableCollection<IGroupViewModel>
            {
                viewModelFactory.CreateCloudViewModel(),
                viewModelFactory.CreateToolboxViewModel(),
                _activeRepository,
                _fileChanges,
                _mergeConflicts
            };

            // The panels are disposed with the explorer, which created them.
            foreach (var panel in panels)
            {
                panel.DisposeWith(_cleanUp);
            }

            Panels = new ReadOnlyObservableCollection<IGroupViewModel>(panels);
        }

        public ReadOnlyObservableCollection<IGroupViewModel> Panels { get; }

        /// <summary>
        /// Index of the panel shown, in <see cref="Panels"/>; the cloud tree comes first.
        /// </summary>
        public int SelectedIndex
        {
            get => _selectedIndex;
            set => this.RaiseAndSetIfChanged(ref _selectedIndex, value);
        }

        public void ShowMergeConflictsPane() => Show(_mergeConflicts);

        public void ShowFileChangesPane() => Show(_fileChanges);

        public void ShowActiveRepositoryPane() => Show(_activeRepository);

        public void Dispose()
        {
            _cleanUp.Dispose();
        }

        private void Show(IGroupViewModel panel)
        {
            panel.IsVisible = true;
            SelectedIndex = Panels.IndexOf(panel);
        }
    }
}
