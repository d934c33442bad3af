/*
 * Abstract base for a group in a group collection: it holds a display name, an icon, and selection
 * and visibility flags, each raising change notifications through ReactiveUI.
 */
using System;
using System.Windows.Media;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels
{
    public abstract class GroupViewModel : ViewModelBase, IGroupViewModel
    {
        private string _displayName;
        private ImageSource _icon;
        private bool _isSelected;
        /// <summary>
        /// Starts true, so a newly added group appears in GroupCollectionViewModel.Groups until
        /// something hides it.
        /// </summary>
        private bool _isVisible = true;

        protected GroupViewModel(IMessageService messageService, string displayName = null)
            : base(messageService)
        {
            _displayName = displayName;
        }

        [NoChangeTracking]
        public virtual string DisplayName
        {
            get => _displayName;
            set => this.RaiseAndSetIfChanged(ref _displayName, value);
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => this.RaiseAndSetIfChanged(ref _isVisible, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => this.RaiseAndSetIfChanged(ref _isSelected, value);
        }

        public ImageSource Icon
        {
            get => _icon;
            set => this.RaiseAndSetIfChanged(ref _icon, value);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Empty hook that subclasses override to release their own resources; Dispose calls it
        /// with true and then suppresses finalization.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
