/*
 * Edits one key/value tag held by the parent tag list at position Index. Name and Value edits wait
 * for 500 ms of quiet, then are validated. If the tag is changed and valid, it is written back to
 * the parent and remembered as the saved value. A tag whose value starts empty is in adding mode.
 * That mode suppresses validation until a value is typed or the row is deselected, so a blank new
 * row shows no errors. IsEditing follows selection, adding mode and errors.
 */
using EnsureThat;
using JetBrains.Annotations;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Validators;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Extensions;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    [UsedImplicitly]
    public sealed class RunbookTagViewModel : ReactiveObject
    {
        private static readonly RunbookTagValidator Validator = new RunbookTagValidator();
        /// <summary>
        /// Starting from a result with no failures keeps HasErrors false until the first real
        /// validation.
        /// </summary>
        private static readonly ValidationResult EmptyValidationResult = new ValidationResult();

        private readonly RunbookTagsViewModel _parent;

        private bool _isAdding;
        private bool _isEditing;
        private bool _isSelected;

        private string _name;
        /// <summary>
        /// The last pair written to the parent; IsChanged compares the current Name and Value
        /// against it.
        /// </summary>
        private KeyValuePair<string, string> _savedValue;
        private string _value;
        private ValidationResult _validationResult = EmptyValidationResult;

        public RunbookTagViewModel(RunbookTagsViewModel parent, int index, KeyValuePair<string, string> tag)
        {
            _parent = EnsureArg.IsNotNull(parent, nameof(parent));
            _savedValue = tag;
            Index = index;
            Name = tag.Key;
            Value = tag.Value;
            // A tag with an empty value begins in adding mode.
            IsAdding = tag.Value.IsNullOrEmpty();

            DiscardTag = ReactiveCommand.Create(() => _parent.RemoveTag(Index));

            // IsEditing is recomputed only when IsSelected emits, reading IsAdding and HasErrors
            // at that moment.
            this.WhenAnyValue(x => x.IsSelected)
                .Subscribe(isSelected => IsEditing = isSelected || IsAdding || HasErrors);

            // Skip(1) drops the initial emission so a new row is not validated. Each later
            // deselection forces validation, which also ends adding mode.
            this.WhenAnyValue(x => x.IsSelected)
                .Skip(1)
                .WhereFalse()
                .Subscribe(_ => Validate(force: true));

            // The initial Name/Value pair also passes the throttle, so OnUpdateTag runs once after
            // construction. It finds nothing changed and returns.
            this.WhenAnyValue(x => x.Name, x => x.Value)
                .Throttle(TimeSpan.FromMilliseconds(500), RxApp.MainThreadScheduler)
                .Subscribe(_ => OnUpdateTag());
        }

        public IEnumerable<RunbookTagViewModel> AllTags => _parent.Tags;
        public ReactiveCommand<Unit, Unit> DiscardTag { get; }
        public bool HasErrors => ValidationResult?.IsValid == false;
        public int Index { get; }

        public bool IsAdding
        {
            get => _isAdding;
            private set => this.RaiseAndSetIfChanged(ref _isAdding, value);
        }

        /// <summary>
        /// Names compare case-insensitively and values exactly. For example, renaming "Env" to
        /// "ENV" with the same value counts as unchanged and is not written back.
        /// </summary>
        public bool IsChanged => !_savedValue.Key.Equals(Name, StringComparison.OrdinalIgnoreCase) || !_savedValue.Value.Equals(Value, StringComparison.Ordinal);

        public bool IsEditing
        {
            get => _isEditing;
            set => this.RaiseAndSetIfChanged(ref _isEditing, value);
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

        public ValidationResult ValidationResult
        {
            get => _validationResult;
            private set => this.RaiseAndSetIfChanged(ref _validationResult, value);
        }

        public string Value
        {
            get => _value;
            set => this.RaiseAndSetIfChanged(ref _value, value);
        }

        public override string ToString() => Name + " : " + Value;

        private void OnUpdateTag()
        {
            // Validation runs before the change check, so errors still show when the text returns
            // to the saved pair.
            Validate();

            if (!IsChanged)
            {
                return;
            }

            if (IsAdding)
            {
                // In adding mode an empty value stays silent. Once a value exists, the forced
                // validation below ends adding mode and checks the tag.
                if (Value.IsNullOrEmpty())
                {
                    //we just skipped validation so all good.
                    return;
                }
                Validate(force: true);
            }

            if (HasErrors)
            {
                return;
            }

            // Updating the saved pair first makes later emissions of the same text count as
            // unchanged.
            _savedValue = new KeyValuePair<string, string>(Name, Value);
            _parent.UpdateTag(Index, Name, Value);
        }

        private void Validate(bool force = false)
        {
            // Unforced calls do nothing while adding. Any call that gets past this clears
            // IsAdding, and nothing sets it back to true.
            if (IsAdding && !force)
            {
                return;
            }

            IsAdding = false;
            ValidationResult = Validator.Validate(this);
        }
    }
}
