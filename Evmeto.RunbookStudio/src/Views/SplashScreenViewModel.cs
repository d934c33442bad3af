/*
 * A splash screen view model that holds a changeable status text, starting as "Starting...", and a
 * fixed major.minor version string.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using DynamicData.Binding;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.ViewModels;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views
{
    public class SplashScreenViewModel : RunbookStudioScreen
    {
        public SplashScreenViewModel(IMessageService messageService) : base(messageService)
        {
            Status = "Starting...";

            var version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            Version = $"{version.FileMajorPart}.{version.FileMinorPart}";
        }

        private string _status;
        public string Status
        {
            get => _status;
            // Raises a property change only when the new text differs from the current one.
            set => this.RaiseAndSetIfChanged(ref _status, value);
        }

        public string Version { get; }
    }
}
