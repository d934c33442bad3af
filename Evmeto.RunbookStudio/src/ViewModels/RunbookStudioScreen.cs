using System;
using System.Windows;
using Evmeto.RunbookStudio.Interfaces;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels
{
    /// <summary>
    /// Base for the program's screens (the shell, documents, panes and task screens): a view model
    /// with a display name and an activation life cycle that forwards user messages and busy
    /// indicators to the injected message service.
    /// </summary>
    public abstract class RunbookStudioScreen : ViewModelBase, IRunbookStudioScreen
    {
        private string _displayName;
        private bool _isActive;
        private bool _isInitialized;

        /// <summary>
        /// Without a display name the screen is named after its type.
        /// </summary>
        protected RunbookStudioScreen(IMessageService messageService, string displayName = null)
            : base(messageService)
        {
            _displayName = displayName ?? GetType().Name;
        }

        /// <inheritdoc/>
        public event EventHandler<ActivationEventArgs> Activated;

        /// <inheritdoc/>
        public event EventHandler<DeactivationEventArgs> AttemptingDeactivation;

        /// <inheritdoc/>
        public event EventHandler<DeactivationEventArgs> Deactivated;

        /// <inheritdoc/>
        public virtual string DisplayName
        {
            get => _displayName;
            set => this.RaiseAndSetIfChanged(ref _displayName, value);
        }

        /// <inheritdoc/>
        public bool IsActive
        {
            get => _isActive;
            private set => this.RaiseAndSetIfChanged(ref _isActive, value);
        }

        /// <summary>
        /// True once the screen has been activated for the first time.
        /// </summary>
        public bool IsInitialized
        {
            get => _isInitialized;
            private set => this.RaiseAndSetIfChanged(ref _isInitialized, value);
        }

        /// <summary>
        /// Activating an active screen does nothing; the first activation runs OnInitialize before
        /// OnActivate.
        /// </summary>
        public void Activate()
        {
            if (IsActive)
            {
                return;
            }

            var initialized = false;
            if (!IsInitialized)
            {
                IsInitialized = initialized = true;
                OnInitialize();
            }

            IsActive = true;
            OnActivate();
            Activated?.Invoke(this, new ActivationEventArgs { WasInitialized = initialized });
        }

        /// <summary>
        /// An inactive screen is only deactivated again when it is being closed.
        /// </summary>
        public void Deactivate(bool close)
        {
            if (!IsActive && !(IsInitialized && close))
            {
                return;
            }

            AttemptingDeactivation?.Invoke(this, new DeactivationEventArgs { WasClosed = close });
            IsActive = false;
            OnDeactivate(close);
            Deactivated?.Invoke(this, new DeactivationEventArgs { WasClosed = close });
        }

        /// <summary>
        /// Screens close freely unless they override this, e.g. to ask about unsaved changes.
        /// </summary>
        public virtual void CanClose(Action<bool> callback)
        {
            callback(true);
        }

        /// <summary>
        /// Closes the screen if CanClose allows it: it is deactivated with close set, so whoever
        /// shows it (a window, a document pane) removes it on Deactivated.
        /// </summary>
        public virtual void TryClose(bool? dialogResult = null)
        {
            CanClose(canClose =>
            {
                if (canClose)
                {
                    Deactivate(true);
                }
            });
        }

        protected virtual void OnInitialize()
        {
        }

        protected virtual void OnActivate()
        {
        }

        protected virtual void OnDeactivate(bool close)
        {
        }
    }
}
