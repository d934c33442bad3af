/*
 * A dialog that lists one runbook's validation failures, with toggles to show or hide errors and
 * warnings. Both counts and the list contents are taken once from the given result. The two
 * toggles build a predicate that DynamicData reapplies whenever either toggle changes, so Issues
 * refills on the UI thread. Continue closes the dialog with a true result, but it can run only
 * when the result had no errors.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using EnsureThat;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Interfaces;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public sealed class ValidationErrorsViewModel : DialogWindowBase, IDialogViewModel
    {
        private readonly ReadOnlyObservableCollection<ValidationFailure> _failures;
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();

        private bool _showErrors = true;
        private bool _showWarnings = true;

        public ValidationErrorsViewModel(string runbookName,
            ValidationResult validationResult,
            IMessageService messageService) : base(messageService)
        {
            RunbookName = Ensure.String.IsNotNullOrEmpty(runbookName, nameof(runbookName));
            Ensure.Any.IsNotNull(validationResult, nameof(validationResult));

            // A failure for which neither IsError nor IsWarning holds is counted in neither total.
            ErrorCount = validationResult.Errors.Count(x => x.IsError());
            WarningCount = validationResult.Errors.Count(x => x.IsWarning());

            // Emits a new predicate whenever either toggle changes; the Filter operator
            // re-evaluates every item against it.
            var filter = this.WhenAnyValue(x => x.ShowWarnings, x => x.ShowErrors, BuildValidationFailureFilter);

            // Filled once; the list never changes after construction.
            var source = new SourceList<ValidationFailure>();
            source.AddRange(validationResult.Errors);

            //Validation messages are displayed on the view via 'Issues'
            //Using DynamicData, bind these to a Filtered Observable Collection and populate on the UI thread
            source.Connect()
                .Filter(filter)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _failures)
                .Subscribe()
                .DisposeWith(_cleanUp);

            // ErrorCount is fixed at construction, so this gate is constant. For example, with 2
            // errors Continue stays disabled for the life of the dialog.
            var canAddMessages = this.WhenAnyValue(x => x.ErrorCount).Select(x => x == 0);

            #region Validation and cancel
            Continue = ReactiveCommand.Create(() =>
            {
                DialogResult = true;
            }, canAddMessages);
            #endregion
        }


        public ReactiveCommand<Unit, Unit> Continue { get; }

        public int ErrorCount { get; }

        public ReadOnlyObservableCollection<ValidationFailure> Issues => _failures;

        public string RunbookName { get; }

        public bool ShowErrors
        {
            get => _showErrors;
            set => this.RaiseAndSetIfChanged(ref _showErrors, value);
        }

        public bool ShowWarnings
        {
            get => _showWarnings;
            set => this.RaiseAndSetIfChanged(ref _showWarnings, value);
        }

        public int WarningCount { get; }

        /// <summary>
        /// Example: with ShowErrors false and ShowWarnings true, only warnings pass. A failure that
        /// is neither a warning nor an error never passes.
        /// </summary>
        private static Func<ValidationFailure, bool> BuildValidationFailureFilter(bool showWarnings, bool showErrors)
        {
            return validationFailure => (validationFailure.IsWarning() && showWarnings) ||
                (validationFailure.IsError() && showErrors);
        }
    }
}
