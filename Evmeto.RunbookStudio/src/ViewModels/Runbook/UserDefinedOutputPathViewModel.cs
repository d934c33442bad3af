/*
 * Holds a user-typed output path and publishes it as an optional OutputPathInfo in Result once
 * typing settles. The path starts as the constructor argument, or empty for null. Result stays
 * unset until the first edit.
 */
using DynamicData.Kernel;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Helpers;
using ReactiveUI;
using System.Reactive.Linq;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public class UserDefinedOutputPathViewModel : ReactiveObject, IInvocationActivityOutputPathViewModel
    {
        private Optional<OutputPathInfo> _result;
        private string _outputPath;

        public UserDefinedOutputPathViewModel(string path)
        {
            OutputPath = path ?? string.Empty;

            // Skip(1) drops the initial path, so Result reflects only edits. Each value that
            // passes ThrottleUserInput is wrapped with an empty string as its second field.
            this.WhenAnyValue(x => x.OutputPath)
                .Skip(1)
                .ThrottleUserInput()
                .Select(x => Optional<OutputPathInfo>.Create(new OutputPathInfo(x, string.Empty)))
                .BindTo(this, y => y.Result);
        }

        public Optional<OutputPathInfo> Result
        {
            get => _result;
            private set => this.RaiseAndSetIfChanged(ref _result, value);
        }

        public string OutputPath
        {
            get => _outputPath;
            set => this.RaiseAndSetIfChanged(ref _outputPath, value);
        }
    }
}
