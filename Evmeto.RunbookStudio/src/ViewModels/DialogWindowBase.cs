/*
 * Base for simple dialog view models: the Close command ends the dialog by setting DialogResult,
 * which views can bind to, and Dispose follows the standard pattern with an overridable
 * Dispose(bool).
 */
using System;
using System.Windows.Input;
using ReactiveUI;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;

namespace Evmeto.RunbookStudio.ViewModels
{
    public abstract class DialogWindowBase
        : ViewModelBase, IDialogViewModel
    {
        private bool? _dialogResult;

        protected DialogWindowBase(IMessageService messageService)
            : base(messageService)
        {
            Close = ReactiveCommand.Create(OnClose);
        }

        public ICommand Close { get; }

        [NotValidated]
        public bool? DialogResult
        {
            get => _dialogResult;
            set => this.RaiseAndSetIfChanged(ref _dialogResult, value);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// By default closing reports success; overrides can choose another result.
        /// </summary>
        protected virtual void OnClose()
        {
            DialogResult = true;
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
