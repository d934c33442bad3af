/*
 * Represents one file in the working-directory tree. It can be dragged but never accepts drops,
 * and its Open command loads the file through the document manager only for runbook and script
 * extensions. Copy and move ask before replacing an existing destination file, delete asks for
 * confirmation, and rename checks the new name before calling the file service. A
 * RunbookStudioException from these paths is shown to the user instead of being thrown further.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Exceptions;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;
using Splat;
using Evmeto.RunbookStudio.ViewModels;
using Evmeto.RunbookStudio.ViewModels.VersionControl;

namespace Evmeto.RunbookStudio.VersionControl
{
    public sealed class FileInfoViewModel : FileSystemInfoViewModel
    {
        private readonly IDocumentManager _documentManager;

        public FileInfoViewModel(
            DynamicData.Node<GitFileSystemInfo, string> node,
            IWorkingDirectoryViewModel parent,
            IDocumentManager documentManger,
            IFileService fileService,
            IGitChangeService changeService,
            IMessageService messageService)
            : base(
                node,
                parent, fileService, messageService)
        {
            _documentManager = Ensure.That(documentManger, nameof(documentManger)).IsNotNull().Value;
            Ensure.That(changeService, nameof(changeService)).IsNotNull();

            IsDropTarget = false;
            IsDraggable = true;

            // canOpen is computed once from the name at construction, so a later rename does not
            // change whether Open is enabled.
            var canOpen = Observable.Return(IsRunbookFile());
            Open = ReactiveCommand.CreateFromTask(OnOpen, canOpen);
            Open.ThrownExceptions.Subscribe(ShowError);
        }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Open { get; }

        public override void Copy(string destination)
        {
            if (!IsCopyOrMoveAllowed(destination)) return;

            using (ShowBusyCursor())
            {
                FileService.CopyFile(FullPath, destination, true);
            }
        }

        public override void Move(string destination)
        {
            if (!IsCopyOrMoveAllowed(destination)) return;

            using (ShowBusyCursor())
            {
                FileService.MoveFile(FullPath, destination, true);
            }
        }

        protected override void OnDelete()
        {
            try
            {
                var message = $"Are you sure you want to delete '{Name}'?";
                if (ShowYesOrNo(message) == System.Windows.MessageBoxResult.Yes)
                {
                    FileService.DeleteFile(FullPath);
                }
            }
            catch (RunbookStudioException e)
            {
                ShowError(e.Message);
            }
        }

        protected override void OnRenamed()
        {
            try
            {
                // Ordinal comparison, so a change of letter case alone counts as a rename.
                if (FileSysteminfo.Name.Equals(Name, StringComparison.Ordinal)) return;

                if (!Name.IsValidFileName())
                {
                    Name = FileSysteminfo.Name;
                    return;
                }

                // A name typed without an extension gets the old one back, for example
                // "deploy.ps1" renamed to "deploy" becomes "deploy.ps1", and this call returns
                // without renaming the file on disk.
                if (System.IO.Path.GetExtension(Name).IsNullOrEmpty())
                {
                    Name += System.IO.Path.GetExtension(FileSysteminfo.Name);
                    return;
                }

                var path = System.IO.Path.Combine(DirectoryName, Name);
                // The parent watches for the new path before the rename, so the renamed entry is
                // selected once it appears.
                Parent.SelectWhenLoaded(path);
                FileService.RenameFile(FullPath, Name);
            }
            catch (RunbookStudioException e)
            {
                Name = FileSysteminfo.Name;
                ShowError(e);
            }
        }

        private System.Windows.MessageBoxResult ConfirmOverwrite()
        {
            var message = $@"The destination already has a file named '{FileName}'. Do you want to replace the file in the destination?'";
            return ShowYesOrNo(message);
        }

        private bool IsCopyOrMoveAllowed(string destination)
        {
            if (destination.Equals(FullPath, StringComparison.OrdinalIgnoreCase)) return false;

            // A copy onto the file's own path is refused without asking, comparing paths without
            // case. An existing destination proceeds only on Yes.
            return !FileService.FileExists(destination) || ConfirmOverwrite() == System.Windows.MessageBoxResult.Yes;
        }

        private bool IsRunbookFile()
        {
            // Upper-casing makes ".Ps1" match ".PS1"; a name without an extension yields an empty
            // string and falls to false.
            var extension = System.IO.Path.GetExtension(Name)?.ToUpperInvariant();
            switch (extension)
            {
                case ".GRAPHRUNBOOK":
                case ".RUNBOOK":
                case ".PS1":
                case ".PY":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// A RunbookStudioException is shown here, and any other exception reaches
        /// Open.ThrownExceptions, which also shows it.
        /// </summary>
        private async Task OnOpen()
        {
            try
            {
                await _documentManager.OpenRunbookAsync(FullPath);
            }
            catch (RunbookStudioException e)
            {
                ShowError(e);
            }
        }
    }
}
