/*
 * Keeps an editable copy of a code activity's OutputTypeName and writes edits back to the activity
 * after passing them through ThrottleUserInput. The binding subscription is held in _cleanUp and
 * disposed before the base class's Dispose.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Interfaces;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public sealed class CodeActivityPropertiesViewModel : ActivityPropertiesViewModel
    {
        private string _outputTypeName;

        private readonly IDisposable _cleanUp;

        public CodeActivityPropertiesViewModel(ICodeActivityViewModel activity, IMessageService messageService)
            : base(activity, messageService)
        {
            // Filled before the subscription starts, so the value first pushed back to the
            // activity is its own current name.
            OutputTypeName = activity.OutputTypeName;

            _cleanUp = this.WhenAnyValue(x => x.OutputTypeName)
                .ThrottleUserInput()
                .BindTo(activity, x => x.OutputTypeName);
        }

        public string OutputTypeName
        {
            get { return _outputTypeName; }
            set { this.RaiseAndSetIfChanged(ref _outputTypeName, value); }
        }

        protected override void Dispose(bool disposing)
        {
            _cleanUp?.Dispose();

            base.Dispose(disposing);
        }
    }
}
