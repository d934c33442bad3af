using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using EnsureThat;

using DynamicData;

using Evmeto.RunbookStudio.Common;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.ViewModels.Automation;

using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels
{
    /// <summary>
    /// Implements common members for objects used by Runbook Studio, including TreeView
    /// objects
    /// </summary>
    public abstract class ResourceViewModel : ReactiveObject, IResourceViewModel
    {
        private bool _isExpanded;
        private bool _isSelected;
        private bool _isVisible = true;
        private string _name;
        private string _statusMessage;
        private int _order;
        private SyncStatus _syncStatus;

        /// <summary>
        /// Creates a new instance of <see cref="ResourceViewModel"/>.
        /// </summary>
        protected ResourceViewModel(string name, IMessageService messageService)
        {
            // The name must be non-null and non-empty here, but the Name setter does not check
            // later values.
            _name = Ensure.String.IsNotNullOrEmpty(name, nameof(name));
            MessageService = Ensure.Any.IsNotNull(messageService, nameof(messageService));
            IsVisible = true;
        }

        /// <summary>
        /// A <see cref="IObservableCache{T,TKey}"/> containing the parent's resources.
        /// </summary>
        public IObservableCache<IResourceViewModel, string> AllResources { get; protected set; }

        /// <summary>
        /// <see cref="Children"/> of this resource object, which are displayed underneath
        /// it in the TreeView.
        /// </summary>
        public virtual IEnumerable<IResourceViewModel> Children
        {
            get { return Enumerable.Empty<IResourceViewModel>(); }
        }

        /// <summary>
        /// If true, the object itself is not matched when the user searches
        /// </summary>
        public bool ExcludeFromSearch { get; set; }

        protected IMessageService MessageService { get; private set; }

        /// <summary>
        /// Cleans up this object
        /// </summary>
        public void Dispose()
        {
            // Overrides of Dispose(bool) release resources; the base has nothing to release.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <inheritdoc />
        public int Order
        {
            get
            {
                return _order;
            }
            set
            {
                // Raises the change notification only when the value actually changes.
                this.RaiseAndSetIfChanged(ref _order, value);
            }
        }

        /// <summary>
        /// True if this object is expanded in the TreeView
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { this.RaiseAndSetIfChanged(ref _isExpanded, value); }
        }

        /// <summary>
        /// True if this object is selected
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set { this.RaiseAndSetIfChanged(ref _isSelected, value); }
        }

        /// <inheritdoc />
        public bool IsVisible
        {
            get { return _isVisible; }
            set { this.RaiseAndSetIfChanged(ref _isVisible, value); }
        }

        /// <summary>
        /// Name of this resource object
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { this.RaiseAndSetIfChanged(ref _name, value); }
        }

        /// <inheritdoc />
        public string StatusMessage
        {
            get { return _statusMessage; }
            set { this.RaiseAndSetIfChanged(ref _statusMessage, value); }
        }

        /// <inheritdoc />
        public SyncStatus SyncStatus
        {
            get { return _syncStatus; }
            set { this.RaiseAndSetIfChanged(ref _syncStatus, value); }
        }

        /// <summary>
        /// Collapses this object and all of its child objects
        /// </summary>
        public virtual void Collapse()
        {
            IsExpanded = false;

            // AllResources stays null until a subclass assigns it, and the walk stops at this
            // item.
            if (AllResources == null)
            {
                return;
            }

            foreach (IResourceViewModel item in AllResources.Items)
            {
                item.Collapse();
            }
        }

        /// <summary>
        /// The base returns null; types that have a work tab override this to supply it.
        /// </summary>
        public virtual IRunbookStudioScreen CreateTaskScreen()
        {
            return null;
        }

        /// <summary>
        /// Expands this object and all of its child objects
        /// </summary>
        public virtual void Expand()
        {
            IsExpanded = true;

            // Overrides of Children may return null; the base returns an empty sequence.
            if (Children == null)
            {
                return;
            }

            foreach (IResourceViewModel item in Children)
            {
                item.Expand();
            }
        }

        /// <summary>
        /// Hides this item unless the text is empty or its own name matches. When it matches, its
        /// resources are shown as they are rather than searched. Otherwise it stays visible only if
        /// some resource below it matches.
        /// </summary>
        public virtual void Search(string searchText, TextSearchOptions options)
        {
            IsVisible = searchText.IsNullOrEmpty() || (!ExcludeFromSearch && IsMatch(searchText, options));

            if (AllResources == null)
            {
                return;
            }

            if (IsVisible)
            {
                AllResources.Items.MakeAllVisible();
                IsExpanded = true;
                return;
            }

            // Every resource is searched, even after one has matched, so each one's visibility is
            // set. For example, with three resources where only the second matches, this item
            // becomes visible and expanded, and the third is still searched.
            foreach (IResourceViewModel resource in AllResources.Items)
            {
                resource.Search(searchText, options);
                // The |= keeps the item visible once any resource matched; a later non-matching
                // resource cannot hide it again.
                IsVisible |= resource.IsVisible;

                // Search only ever expands. An item with no match keeps whatever expansion it had.
                if (IsVisible)
                {
                    IsExpanded = true;
                }
            }
        }

        public void MakeAllVisible()
        {
            IsVisible = true;

            if (AllResources == null)
            {
                return;
            }

            foreach (IResourceViewModel resource in AllResources.Items)
            {
                resource.MakeAllVisible();
            }
        }

        public override string ToString()
        {
            return Name;
        }

        protected void ShowInfo(string message)
        {
            MessageService.ShowInfo(message);
        }

        protected void ShowError(string message)
        {
            MessageService.ShowError(message);
        }

        protected void ShowError(Exception error)
        {
            // Only the exception's Message is shown.
            Ensure.Any.IsNotNull(error, nameof(error));

            MessageService.ShowError(error.Message);
        }

        protected MessageBoxResult ShowYesNo(string message)
        {
            return MessageService.ShowYesOrNo(message);
        }

        protected MessageBoxResult ShowYesNoCancel(string message)
        {
            return MessageService.ShowYesNoCancel(message);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        protected bool IsMatch(string searchText, TextSearchOptions options)
        {
            return Name.IsMatch(searchText, options);
        }

        /// <summary>
        /// Opens a tab for the current object, for example the runbook view, or the
        /// trigger dialog
        /// </summary>
        public virtual void ShowTaskScreen()
        {
            IRunbookStudioScreen screen = CreateTaskScreen();
            // The screen is passed on as returned, including the base's null.
            MessageService.ActivateTaskScreen(screen);
        }
    }
}
