/*
 * Backs a smart property whose value is picked from a file or folder dialog. The initial value
 * comes from the parent's stored smart value, or an empty string when there is none. Every later
 * change of Value is written to the parent as a string and then triggers the parent's Refresh
 * command.
 */
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public sealed class BrowserSmartPropertyViewModel : SmartPropertyViewModelBase
    {
        private readonly IDialogService _dialogService;

        public BrowserSmartPropertyViewModel(ISmartActivityViewModel parent, Parameter property, IDialogService dialogService) : base(property)
        {
            _dialogService = dialogService.EnsureArg(nameof(dialogService)).IsNotNull().Value;
            parent.EnsureArg(nameof(parent)).IsNotNull();

            Browse = ReactiveUI.ReactiveCommand.Create(OnBrowse);
            BrowserType = property.BrowserType;
            Filter = property.FileFilter;

            parent.TryGetSmartValue(property.Id, out var value);
            Value = value ?? string.Empty;

            // Skip(1) keeps the initial load from writing back and refreshing. A null Value is
            // passed on as null, not as an empty string.
            this.WhenAnyValue(x => x.Value).Skip(1).Do(x => parent.AssignSmartValue(Id, x?.ToString())).Select(_ => Unit.Default)
                .InvokeCommand(parent.Refresh);
        }

        public ReactiveCommand<Unit, Unit> Browse { get; }

        public string Filter { get; }

        public BrowserType BrowserType { get; }

        /// <summary>
        /// A BrowserType other than Folder or File leaves Browse doing nothing.
        /// </summary>
        private void OnBrowse()
        {
            switch (BrowserType)
            {
                case BrowserType.Folder:
                    ShowFolderBrowser();
                    break;
                case BrowserType.File:
                    ShowFileBrowser();
                    break;
            }
        }

        private void ShowFileBrowser()
        {
            // The current value is used as the initial directory. Only the first selected path is
            // taken.
            var path = _dialogService.ShowOpenFileDialog(filter: Filter, initialDirectory: Value?.ToString()).FirstOrDefault();

            // A cancelled dialog returns no path, which leaves Value unchanged.
            if (path.IsNotNullOrEmpty())
            {
                Value = path;
            }
        }

        private void ShowFolderBrowser()
        {
            var path = _dialogService.ShowOpenFolderDialog(Value?.ToString());

            if (path.IsNotNullOrEmpty())
            {
                Value = path;
            }
        }
    }
}
