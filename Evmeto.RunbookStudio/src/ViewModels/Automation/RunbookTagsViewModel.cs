/*
 * Holds the tag list of a runbook for editing in a dialog. A source cache keyed by row position
 * holds name/value pairs. It is transformed into one RunbookTagViewModel per row, sorted by
 * position and bound to Tags. Whenever any row's validation changes, the whole dialog is
 * revalidated, in batches. Typing a new tag name adds a row after a pause, and that row is then
 * auto-selected. Saving copies the cache back into the asset's Tags and pushes the asset to Azure,
 * while discarding reloads the cache from the asset.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Validators;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public sealed class RunbookTagsViewModel : SaveDialogWindowBase
    {
        /// <summary>
        /// One validator instance is shared by every dialog, since it is static.
        /// </summary>
        private static readonly RunbookTagsValidator Validator = new RunbookTagsValidator();

        /// <summary>
        /// The key is the row's position and the value is the tag name/value pair; RemoveTag and
        /// OnDiscardAllChanges renumber keys to 0..n-1, which AddTag relies on when it picks the
        /// next key.
        /// </summary>
        private readonly SourceCache<KeyValuePair<int, KeyValuePair<string, string>>, int> _sourceCache;
        private readonly IObservableCache<RunbookTagViewModel, int> _transformedCache;
        /// <summary>
        /// Only the latest auto-select subscription is kept, because assigning a new one disposes
        /// the previous one.
        /// </summary>
        private readonly SerialDisposable _autoSelector;
        private readonly IAzureService _azureService;
        private readonly RunbookAsset _runbookAsset;
        private readonly IDisposable _cleanUp;
        private RunbookTagViewModel _selectedItem;
        private string _newTagName;
        private string _newTagValue;

        public RunbookTagsViewModel(RunbookAsset runbookAsset, IAzureService azureService, IMessageService messageService)
            : base(messageService)
        {
            _autoSelector = new SerialDisposable();

            _runbookAsset = Ensure.Any.IsNotNull(runbookAsset, nameof(runbookAsset));
            _azureService = Ensure.Any.IsNotNull(azureService, nameof(azureService));

            _sourceCache =
                new SourceCache<KeyValuePair<int, KeyValuePair<string, string>>, int>(
                    x => x.Key);

            DiscardAllChanges = ReactiveCommand.Create(OnDiscardAllChanges);

            int index = 0;
            // The counter is captured by the lambda, so tags are keyed in enumeration order: tags
            // a, b, c become keys 0, 1, 2.
            _sourceCache.AddOrUpdate(runbookAsset.Tags.Select(x => new KeyValuePair<int, KeyValuePair<string, string>>(index++, x)));

            // With no update action, a re-added key (for example by UpdateTag) keeps its view
            // model, which already shows the edit, so row bindings and selection survive it.
            _transformedCache =
                DynamicDataEx.TransformWithInlineUpdate(
                        _sourceCache.Connect(),
                        x => new RunbookTagViewModel(this, x.Key, x.Value), null)
                    .AsObservableCache();

            // AutoRefresh re-emits a row whenever its ValidationResult changes. Batch collects
            // those changes for 500 ms, so a burst of edits causes one whole-dialog validation.
            IDisposable refreshDispose =
                _transformedCache
                    .Connect()
                    .AutoRefresh(x => x.ValidationResult)
                    .Batch(TimeSpan.FromMilliseconds(500), RxApp.MainThreadScheduler)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Do(_ => ValidationResult = Validator.Validate(this))
                    .Subscribe();

            // The 25 passed to Bind is the reset threshold: a changeset larger than that rebuilds
            // the bound collection instead of applying single changes. DisposeMany disposes row
            // view models as they leave the cache.
            IDisposable dataDispose =
                _transformedCache
                    .Connect()
                    .Sort(SortExpressionComparer<RunbookTagViewModel>.Ascending(x => x.Index))
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Bind(out var tags, 25)
                    .DisposeMany()
                    .Subscribe();

            Tags = tags;

            // After typing pauses for 500 ms, a non-empty name adds a tag. AddTag then clears
            // NewTagName, and the Where filter drops that empty value so no second add happens.
            this
                .WhenAnyValue(x => x.NewTagName)
                .Throttle(TimeSpan.FromMilliseconds(500), RxApp.MainThreadScheduler)
                .Where(x => x.IsNotNullOrEmpty())
                .Subscribe(_ => AddTag());

            // Disposing the source cache completes its stream, which ends the pipelines built on
            // it.
            _cleanUp = new CompositeDisposable(
                _sourceCache,
                _autoSelector,
                dataDispose,
                refreshDispose);
        }

        public ReactiveCommand<Unit, Unit> DiscardAllChanges { get; }

        [NotValidated]
        public ReadOnlyObservableCollection<RunbookTagViewModel> Tags { get; }

        public string NewTagName
        {
            get { return _newTagName; }
            set { this.RaiseAndSetIfChanged(ref _newTagName, value); }
        }

        public string NewTagValue
        {
            get { return _newTagValue; }
            set { this.RaiseAndSetIfChanged(ref _newTagValue, value); }
        }

        [NotValidated]
        public RunbookTagViewModel SelectedItem
        {
            get { return _selectedItem; }
            set { this.RaiseAndSetIfChanged(ref _selectedItem, value); }
        }

        /// <summary>
        /// Removes the row, then renumbers the survivors in key order so keys stay contiguous: keys
        /// 0, 1, 2 with 1 removed leave values from 0 and 2, which become keys 0 and 1.
        /// </summary>
        public void RemoveTag(int index)
        {
            _sourceCache.Edit(updater =>
            {
                _sourceCache.Remove(index);

                var items = _sourceCache.Items.OrderBy(x => x.Key).Select(x => x.Value).ToList();
                _sourceCache.Clear();

                index = 0;
                updater.AddOrUpdate(items.Select(x => new KeyValuePair<int, KeyValuePair<string, string>>(index++, x)));
            });
        }

        /// <summary>
        /// Replaces the pair stored at an existing key. Both name and value must be non-empty or
        /// Ensure throws, whereas AddTag accepts an empty value.
        /// </summary>
        public void UpdateTag(int index, string name, string value)
        {
            Ensure.String.IsNotNullOrEmpty(name, nameof(name));
            Ensure.String.IsNotNullOrEmpty(value, nameof(value));

            var updatedTag = new KeyValuePair<string, string>(name, value);
            _sourceCache.AddOrUpdate(new KeyValuePair<int, KeyValuePair<string, string>>(index, updatedTag));
        }

        protected override void Dispose(bool disposing)
        {
            _cleanUp?.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Replaces the asset's tag list with the cache contents and then uploads the asset.
        /// Exceptions from the upload propagate to the caller.
        /// </summary>
        protected override async Task<bool?> DoSave()
        {
            var tags = _sourceCache.Items.Select(x => x.Value);

            _runbookAsset.Tags.Clear();
            _runbookAsset.Tags.AddRange(tags);

            await _azureService.CreateOrUpdateAutomationResource(_runbookAsset);

            return true;
        }

        protected override async Task<ValidationResult> DoValidate()
        {
            return await Validator.ValidateAsync(this);
        }

        /// <summary>
        /// Validates the whole dialog first and adds nothing if any error concerns NewTagName.
        /// Because keys are 0..n-1, updater.Count is the next free key: with three tags the new one
        /// gets key 3. A null value is stored as an empty string.
        /// </summary>
        private void AddTag()
        {
            ValidationResult = Validator.Validate(this);
            if (ValidationResult?.Errors.Any(x => x.PropertyName.Equals(nameof(NewTagName), StringComparison.Ordinal)) == true)
                return;

            _sourceCache.Edit(updater =>
            {
                int index = updater.Count;
                var tag = new KeyValuePair<string, string>(
                    NewTagName,
                    NewTagValue ?? string.Empty);
                updater.AddOrUpdate(
                    new KeyValuePair<int, KeyValuePair<string, string>>(index, tag));

                // The row view model does not exist yet inside the edit, so selection waits for it
                // to appear in the transformed cache.
                SelectWhenLoaded(index);
            });

            NewTagName = string.Empty;
            NewTagValue = string.Empty;
        }

        /// <summary>
        /// _runbookAsset.Tags changes only in DoSave, so this restores the tags as last loaded or
        /// saved, renumbered from 0.
        /// </summary>
        private void OnDiscardAllChanges()
        {
            _sourceCache.Edit(updater =>
            {
                updater.Clear();

                _sourceCache.Clear();

                int index = 0;
                updater.AddOrUpdate(_runbookAsset.Tags.Select(x => new KeyValuePair<int, KeyValuePair<string, string>>(index++, x)));
            });
        }

        /// <summary>
        /// Watch emits each change for this key, so the row is selected once it is created. While
        /// the subscription lives, later changes at the same key also set SelectedItem to
        /// change.Current.
        /// </summary>
        private void SelectWhenLoaded(int index)
        {
            _autoSelector.Disposable =
                _transformedCache.Watch(index)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(change =>
                    {
                        SelectedItem = change.Current;
                    });
        }
    }
}
