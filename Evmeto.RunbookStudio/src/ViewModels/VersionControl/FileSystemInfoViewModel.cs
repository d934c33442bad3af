/*
 * Base view model for a file or folder node in a working-directory tree. It wraps the node's
 * GitFileSystemInfo, exposes its name and path parts, and wires four commands: Rename goes through
 * the parent working directory, CopyPathToClipboard and ShowInFolder go through the file service,
 * and Delete goes to a hook a subclass supplies. A name change made after construction reaches the
 * subclass through OnRenamed, and copy and move are also left to derived types.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Exceptions;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public abstract class FileSystemInfoViewModel : TreeNodeViewModel, IFileSystemInfoViewModel
    {
        protected FileSystemInfoViewModel(DynamicData.Node<GitFileSystemInfo, string> node, IWorkingDirectoryViewModel parent, IFileService fileService, Interfaces.IMessageService messageService)
            : base(node?.Item.Name, messageService)
        {
            FileSysteminfo = Ensure.That(node, nameof(node)).IsNotNull().Value.Item;
            FileService = Ensure.That(fileService, nameof(fileService)).IsNotNull().Value;
            Parent = Ensure.That(parent, nameof(parent)).IsNotNull().Value;

            // The parent performs the in-place edit; the Name it sets then reaches OnRenamed
            // through the Renamed subscription below.
            Rename = ReactiveCommand.Create(() => parent.Edit(this));
            CopyPathToClipboard = ReactiveCommand.Create(() => fileService.CopyTextToClipboard(FullPath));
            ShowInFolder = ReactiveCommand.Create(OnOpenFolderLocation);
            Delete = ReactiveCommand.Create(OnDelete);

            // Because this subscribes in the constructor, every later Name change calls the
            // derived OnRenamed.
            Renamed.Subscribe(_ => OnRenamed());
        }

        /// <summary>
        /// Emits each name the node is given after it was created (an in-place edit in the tree).
        /// </summary>
        private IObservable<string> Renamed => this.WhenAnyValue(x => x.Name).Skip(1);

        public abstract void Copy(string destination);

        public abstract void Move(string destination);

        protected abstract void OnDelete();

        protected abstract void OnRenamed();

        public string DirectoryName => FileSysteminfo.DirectoryName;

        public string FileName => FileSysteminfo.Name;

        protected IFileService FileService { get; }

        public GitFileSystemInfo FileSysteminfo { get; }

        public bool IsDraggable { get; protected set; }

        public bool IsDropTarget { get; protected set; }

        public IWorkingDirectoryViewModel Parent { get; }
        public ReactiveCommand<Unit, Unit> Rename { get; }
        public ReactiveCommand<Unit, Unit> CopyPathToClipboard { get; }
        public ReactiveCommand<Unit, Unit> Delete { get; }

        public string FullPath => FileSysteminfo.FullPath;

        public bool IsDirectory { get; protected set; }

        public ReactiveCommand<Unit, Unit> ShowInFolder { get; }

        public override string ToString() => Name;

        /// <summary>
        /// Only RunbookStudioException is caught and shown as an error; any other exception leaves
        /// the ShowInFolder command.
        /// </summary>
        private void OnOpenFolderLocation()
        {
            try
            {
                FileService.OpenFolderLocation(DirectoryName);
            }
            catch (RunbookStudioException ex)
            {
                ShowError(ex);
            }
        }
    }
}
