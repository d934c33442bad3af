/*
 * Holds the output path for one invocation activity, named after its command. Path edits are
 * throttled and republished as Result, an OutputPathInfo built from the path and the full name of
 * object; the browse command can also set the path from a dialog, which goes through the same
 * throttled pipeline.
 */
using DynamicData.Kernel;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public sealed class InvocationActivityOutputViewModel : ReactiveObject, IInvocationActivityOutputPathViewModel
    {
        private Optional<OutputPathInfo> _result;
        private string _outputPath;

        public InvocationActivityOutputViewModel(InvocationActivityType activityType,
                                                   string path,
                                                   IDialogService dialogService)
        {
            Ensure.Any.IsNotNull(activityType, nameof(activityType));

            Name = activityType.CommandName;
            // A null path becomes empty so the pipeline below never sees null.
            OutputPath = path ?? string.Empty;

            // Every throttled value, including an empty path, yields a Result that has a value;
            // before the first throttled value Result is the default Optional.
            this
                .WhenAnyValue(x => x.OutputPath)
                .ThrottleUserInput()
                .Select(x => Optional<OutputPathInfo>.Create(new OutputPathInfo(x, typeof(object).FullName)))
                .BindTo(this, x => x.Result);

            Browse = ReactiveCommand.Create(() =>
            {
                var result = dialogService.ShowOutputPathDialog(activityType);
                // A cancelled dialog yields no value and leaves OutputPath unchanged.
                if (!result.HasValue)
                {
                    return;
                }

                OutputPath = result.Value.Path;
            });
        }

        public string Name { get; }

        public ReactiveCommand<Unit, Unit> Browse { get; }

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
