/*
 * Lets the user pick one of an invocation activity type's output types and returns the choice as
 * an OutputPathInfo. The constructor builds one view model per non-empty type name and keeps them
 * in a list, and the dialog also disposes that list. Validation requires a selection. DoSave then
 * stores the selected path and type name in Result, which stays None if the dialog never saves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using DynamicData.Kernel;
using EnsureThat;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public sealed class OutputTypeBrowserViewModel : SaveDialogWindowBase, IDialogViewModel<OutputPathInfo>
    {
        private readonly List<OutputTypeViewModel> _outputTypes;
        private readonly InvocationActivityType _activityType;
        private readonly IDisposable _cleanUp;

        private OutputTypeViewModel _selectedItem;

        /// <summary>
        /// The validator holds no per-instance state, so one static instance serves every dialog.
        /// </summary>
        private static readonly Validator MyValidator = new Validator();

        public Optional<OutputPathInfo> Result { get; private set; } = Optional<OutputPathInfo>.None;

        public OutputTypeBrowserViewModel(InvocationActivityType activityType, IMessageService messageService) : base(messageService)
        {
            ApplicationStatus.IsBusy();

            _activityType = activityType;
            // Copying into a list runs the lazy query once; otherwise each enumeration would build
            // new view models, distinct from the ones disposed.
            _outputTypes = new List<OutputTypeViewModel>(SelectOutputTypes());

            // The composite takes ownership of every output type view model, so they are disposed
            // with the dialog.
            _cleanUp = new CompositeDisposable(_outputTypes);
        }

        public IEnumerable<OutputTypeViewModel> OutputTypes => _outputTypes;

        public OutputTypeViewModel SelectedItem
        {
            get => _selectedItem;
            set => this.RaiseAndSetIfChanged(ref _selectedItem, value);
        }

        protected override void Dispose(Boolean disposing)
        {
            _cleanUp?.Dispose();

            base.Dispose(disposing);
        }

        protected override Task<Boolean?> DoSave()
        {
            // SelectedItem is dereferenced without a check, and the validator's NotEmpty rule is
            // what excludes null here.
            var outputPathInfo = new OutputPathInfo(SelectedItem.OutputPath, SelectedItem.TypeName);
            Result = Optional<OutputPathInfo>.Create(outputPathInfo);

            return Task.FromResult<Boolean?>(true);
        }

        protected override async Task<ValidationResult> DoValidate()
        {
            return await MyValidator.ValidateAsync(this);
        }

        private IEnumerable<OutputTypeViewModel> SelectOutputTypes()
        {
            // Null or empty names are skipped, so ["A", "", null] yields one view model, labelled
            // "Output".
            return _activityType.OutputTypes
                .Where(typeName => !String.IsNullOrEmpty(typeName))
                .Select(typeName =>
                {
                    var typeInfo = TypeInfoHelper.GetTypeInformation(typeName);

                    return new OutputTypeViewModel("Output", typeInfo, null);
                });
        }

        private sealed class Validator : AbstractValidator<OutputTypeBrowserViewModel>
        {
            public Validator()
            {
                // NotEmpty fails for a null reference, which is the unselected state.
                RuleFor(x => x.SelectedItem)
                    .NotEmpty()
                    .WithMessage("You must select an output type.");
            }
        }
    }
}
