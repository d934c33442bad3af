/*
 * Backs a dialog that shows generated code. Each Splatting value, including the initial one, calls
 * GenerateCodeAsync with that flag. The result is marshalled to the main thread and assigned to
 * Code, with IsBusy set around the call. Copy puts Code on the clipboard and is enabled according
 * to Code.
 */
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Properties;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;
using System;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using System.Reactive;
using System.Reactive.Linq;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public class CodeViewerViewModel : DialogWindowBase
    {
        private string _code;
        private bool _splatting;
        private bool _isBusy;

        public CodeViewerViewModel(ICodeGenerator codeProvider, IFileService fileService, IMessageService messageService)
            : base(messageService)
        {
            codeProvider.EnsureArg(nameof(codeProvider)).IsNotNull();
            fileService.EnsureArg(nameof(fileService)).IsNotNull();

            this.WhenAnyValue(x => x.Splatting)
                .Do(_ => IsBusy = true)
                .SelectMany(codeProvider.GenerateCodeAsync)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Catch<string, Exception>(e =>
                {
                    messageService.ShowError(e);
                    DialogResult = false;
                    return Observable.Return(string.Empty);
                })
                .Do(_ => IsBusy = false)
                .BindTo(this, x => x.Code);

            // Copy's availability follows Code through SelectNotNullOrEmpty.
            var canCopyText = this.WhenAnyValue(x => x.Code).SelectNotNullOrEmpty();
            Copy = ReactiveUI.ReactiveCommand.Create(() => { fileService.CopyTextToClipboard(Code); }, canCopyText);
        }

        public ReactiveCommand<Unit, Unit> Copy { get; }


        public bool Splatting
        {
            get { return _splatting; }
            set { this.RaiseAndSetIfChanged(ref _splatting, value); }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set { this.RaiseAndSetIfChanged(ref _isBusy, value); }
        }

        public string Code
        {
            get { return _code; }
            set { this.RaiseAndSetIfChanged(ref _code, value); }
        }
    }
}
