using System;
using System.Collections.ObjectModel;
using EnsureThat;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels
{
    /// <summary>
    /// The left side of the shell: the cloud, toolbox, repository, changes and merge-conflicts
    /// panes, in that order. The first pane is selected at start.
    /// </summary>
    public sealed class ExplorerViewModel : ReactiveObject, IExplorerViewModel
    {
        private readonly IGroupViewModel _activeRepository;
        private readonly IGroupViewModel _fileChanges;
        private readonly IGroupViewModel _mergeConflicts;

        public ExplorerViewModel(IMessageService messageService, IViewModelFactory viewModelFactory)
        {
            Ensure.Any.IsNotNull(messageService, nameof(messageService));
            Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

            _activeRepository = viewModelFactory.CreateActiveRepositoryViewModel();
            _fileChanges = viewModelFactory.CreateFileChangesViewModel();
            _mergeConflicts = viewModelFactory.CreateMergeConflictsViewModel();

            Panels = new ReadOnlyObservableCollection<IGroupViewModel>(new ObservableCollection<IGroupViewModel>
            {
                viewModelFactory.CreateCloudViewModel(),
                viewModelFactory.CreateToolboxViewModel(),
                _activeRepository,
                _fileChanges,
                _mergeConflicts
            });
            Panels[0].IsSelected = true;
        }

        public ReadOnlyObservableCollection<IGroupViewModel> Panels { get; }

        public void ShowMergeConflictsPane() => Show(_mergeConflicts);

        public void ShowFileChangesPane() => Show(_fileChanges);

        public void ShowActiveRepositoryPane() => Show(_activeRepository);

        public void Dispose()
        {
            foreach (var panel in Panels)
            {
                panel.Dispose();
            }
        }

        /// <summary>
        /// A hidden pane is made visible before it is selected.
        /// </summary>
        private static void Show(IGroupViewModel pane)
        {
            pane.IsVisible = true;
            pane.IsSelected = true;
        }
    }
}
