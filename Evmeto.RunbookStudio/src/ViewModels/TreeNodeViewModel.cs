/*
 * Base for nodes shown in a tree view. It keeps the node's name and its expanded and selected
 * flags with change notification, and offers an empty child list that subclasses can override. It
 * also gives subclasses helpers that forward busy indicators and messages to the shared message
 * service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using EnsureThat;
using Evmeto.RunbookStudio.Interfaces;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels
{
    public abstract class TreeNodeViewModel : ReactiveObject, ITreeNodeViewModel, IDisposable
    {
        private readonly IMessageService _messageService;
        private bool _isExpanded;
        private bool _isSelected;
        private string _name;

        protected TreeNodeViewModel(string name, IMessageService messageService)
        {
            // The name must be non-empty at construction, but the public setter accepts any value
            // afterwards.
            Name = Ensure.String.IsNotNullOrEmpty(name, nameof(name));
            _messageService = Ensure.Any.IsNotNull(messageService, nameof(messageService));
            // The same service is kept both in the private field used by the helpers and in
            // MessageService, for subclasses that call it directly.
            MessageService = Ensure.Any.IsNotNull(messageService, nameof(messageService));
        }

        protected IMessageService MessageService { get; }

        /// <summary>
        /// Dispose pattern: subclasses put their cleanup in the Dispose(bool) override, and
        /// finalization is suppressed afterwards.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public virtual IEnumerable<ITreeNodeViewModel> Children => Enumerable.Empty<ITreeNodeViewModel>();

        public bool IsExpanded
        {
            get => _isExpanded;
            set => this.RaiseAndSetIfChanged(ref _isExpanded, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => this.RaiseAndSetIfChanged(ref _isSelected, value);
        }

        public string Name
        {
            get => _name;
            set => this.RaiseAndSetIfChanged(ref _name, value);
        }

        public override string ToString()
        {
            return Name;
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Returns the service's handle unchanged; the caller owns it and is responsible for
        /// disposing it.
        /// </summary>
        protected IDisposable ShowBusyOverlay(string message)
        {
            return _messageService.ActivateBusyOverlay(message);
        }

        protected IDisposable ShowBusyCursor()
        {
            return _messageService.ShowBusyCursor();
        }

        protected void ShowError(string message)
        {
            _messageService.ShowError(message);
        }

        /// <summary>
        /// Throws if error is null. Only the exception's Message is shown, not its type or stack
        /// trace.
        /// </summary>
        protected void ShowError(Exception error)
        {
            Ensure.Any.IsNotNull(error, nameof(error));
            _messageService.ShowError(error.Message);
        }

        protected void ShowInfo(string message)
        {
            _messageService.ShowInfo(message);
        }

        protected void ShowStatusMessage(string message)
        {
            _messageService.ShowStatusMessage(message);
        }

        protected void ShowWarning(string message)
        {
            _messageService.ShowWarning(message);
        }

        protected MessageBoxResult ShowYesOrNo(string message)
        {
            return _messageService.ShowYesOrNo(message);
        }
    }
}
