/*
 * Wraps one recent-file entry for the menu. Display fields are copied from the model once, and
 * most commands forward to the parent list, which owns the entries. Pinning works by changing the
 * shared model and handing it back through parent.AddOrUpdate, whether the change comes from the
 * PinToList or UnpinFromList commands or from setting IsPinned. Errors from opening a runbook are
 * shown through the message service.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu
{
    public sealed class RecentFileViewModel
        : ReactiveObject
    {
        private bool _isPinned;

        public RecentFileViewModel(IRecentFileListViewModel parent,
            RecentFileInfo model,
            IMessageService messageService)
        {
            EnsureThat.Ensure.Any.IsNotNull(parent, nameof(parent));
            EnsureThat.Ensure.Any.IsNotNull(model, nameof(model));
            EnsureThat.Ensure.Any.IsNotNull(messageService, nameof(messageService));

            Name = model.Name;
            FilePath = model.FilePath;
            LastModified = model.LastModified;
            LastOpened = model.LastOpened;
            IsPinned = model.IsPinned;
            RunbookType = model.RunbookType;

            CopyPathToClipboard = ReactiveCommand.Create(
                () => System.Windows.Clipboard.SetText(FilePath));

            ClearUnpinned = ReactiveCommand.Create(parent.ClearUnpinnedDocuments);

            Open = ReactiveCommand.CreateFromTask(
                async _ => await parent.OpenRunbookAsync(FilePath));

            // Failures thrown by OpenRunbookAsync appear here as an error message instead of going
            // to ReactiveUI's default exception handler.
            Open.ThrownExceptions.Subscribe(ex => messageService.ShowError(ex.Message));

            RemoveFromList = ReactiveCommand.Create(() => parent.Remove(model));

            OpenFileLocation = ReactiveCommand.Create(() =>
            {
                // GetDirectoryName returns null for a root path. The null check and the existence
                // check stop explorer from being launched without a real folder, so a path under a
                // deleted folder does nothing.
                var folder = Path.GetDirectoryName(model.FilePath);

                if (folder != null && Directory.Exists(folder))
                    Process.Start("explorer", folder);
            });

            // Pin and unpin change only the shared model and the parent's copy of it; this view
            // model's IsPinned is not updated by these commands.
            PinToList = ReactiveCommand.Create(() =>
            {
                model.IsPinned = true;
                parent.AddOrUpdate(model);
            });

            UnpinFromList = ReactiveCommand.Create(() =>
            {
                model.IsPinned = false;
                parent.AddOrUpdate(model);
            });

            // WhenAnyValue emits the current value on subscription. Skip(1) drops that first
            // value, so building the view model does not write the model back to the parent and
            // only later changes to IsPinned do.
            this.WhenAnyValue(x => x.IsPinned)
                .Skip(1)
                .Subscribe(x =>
                {
                    model.IsPinned = x;
                    parent.AddOrUpdate(model);
                });
        }

        public ReactiveCommand<Unit, Unit> CopyPathToClipboard { get; }

        public ReactiveCommand<Unit, Unit> Open { get; }

        public ReactiveCommand<Unit, Unit> OpenFileLocation { get; }

        public ReactiveCommand<Unit, Unit> PinToList { get; }

        public ReactiveCommand<Unit, Unit> RemoveFromList { get; }

        public ReactiveCommand<Unit, Unit> UnpinFromList { get; }

        public ReactiveCommand<Unit, Unit> ClearUnpinned { get; }

        public string Name { get; }

        public string FilePath { get; }

        public RunbookType RunbookType { get; }

        public DateTimeOffset? LastOpened { get; }

        public DateTimeOffset LastModified { get; }

        public bool IsPinned
        {
            get => _isPinned;
            set => this.RaiseAndSetIfChanged(ref _isPinned, value);
        }
    }
}
