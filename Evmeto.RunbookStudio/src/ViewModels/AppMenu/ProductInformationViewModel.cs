/*
 * Backs the product information menu. It reads the running assembly's file version once at
 * construction and exposes commands that show the about, license and diagnostics dialogs, copy the
 * version to the clipboard, and open the configured feedback link.
 */
namespace Evmeto.RunbookStudio.ViewModels.AppMenu
{
    using System;
    using System.Diagnostics;
    using System.Reactive;
    using System.Reflection;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using EnsureThat;
    using JetBrains.Annotations;
    using Evmeto.RunbookStudio.Helpers;
    using Evmeto.RunbookStudio.Properties;
    using Evmeto.RunbookStudio.Services;
    using ReactiveUI;

    /// <summary>
    /// View model handling product information.
    /// </summary>
    [UsedImplicitly]
    public class ProductInformationViewModel : ReactiveObject, IProductInformationViewModel
    {
        private readonly IDialogService _dialogService;
        private readonly IDiscoveryService _discoveryService;
        private readonly ILicenseService _licenseService;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProductInformationViewModel"/> class.
        /// </summary>
        /// <param name="dialogService">Dialog service.</param>
        /// <param name="discoveryService">Discovery service.</param>
        /// <param name="licenseService">License service.</param>
        public ProductInformationViewModel(IDialogService dialogService, IDiscoveryService discoveryService, ILicenseService licenseService)
        {
            _dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
            _discoveryService = Ensure.Any.IsNotNull(discoveryService, nameof(discoveryService));
            _licenseService = Ensure.Any.IsNotNull(licenseService, nameof(licenseService));

            // The version comes from the file version resource of the assembly's file on disk. For
            // example, 2.5.1234.7 gives Version "2.5" and Build "1234.7".
            var fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            Version = $"{fileVersionInfo.FileMajorPart}.{fileVersionInfo.FileMinorPart}";
            Build = $"{fileVersionInfo.FileBuildPart}.{fileVersionInfo.FilePrivatePart}";

            About = ReactiveCommand.Create(ShowAboutDialog);

            CopyVersionToClipboard = ReactiveCommand.Create(() =>
            {
                // With the example values above, this copies "2.5 (Build 1234.7)".
                System.Windows.Clipboard.SetText(Version + " (Build " + Build + ")");
            });

            LicenseInformation = ReactiveCommand.Create(ShowLicenseInformationDialog);

            // A ReactiveCommand built from a task reports that it cannot execute while a run is in
            // progress, so diagnostics do not overlap.
            Diagnostics = ReactiveCommand.CreateFromTask(OnDiagnosticsAsync);

            // The absolute URI string from the FeedbackUri setting is passed straight to
            // Process.Start.
            SendFeedback = ReactiveCommand.Create(() => { Process.Start(Settings.Default.FeedbackUri.AbsoluteUri); });
        }

        /// <inheritdoc />
        public ICommand About { get; }

        /// <inheritdoc />
        public ReactiveCommand<Unit, Unit> SendFeedback { get; }

        /// <inheritdoc />
        public ICommand LicenseInformation { get; }

        /// <inheritdoc />
        public ReactiveCommand<Unit, Unit> CopyVersionToClipboard { get; }

        /// <inheritdoc />
        public ReactiveCommand<Unit, Unit> Diagnostics { get; }

        /// <inheritdoc />
        public string Version { get; }

        /// <inheritdoc />
        public string Build { get; }

        /// <inheritdoc />
        public void ShowAboutDialog()
        {
            _dialogService.ShowAboutDialog();
        }

        /// <inheritdoc />
        public void ShowLicenseInformationDialog()
        {
            _dialogService.ShowLicenseInformationDialog();
        }

        /// <summary>
        /// A new helper is built from the discovery and license services on each run. Its result is
        /// awaited before the dialog is shown.
        /// </summary>
        private async Task OnDiagnosticsAsync()
        {
            var diagnostics = new DiagnosticsHelper(_discoveryService, _licenseService);
            var result = await diagnostics.GetDiagnosticsAsync();
            _dialogService.ShowDiagnosticsDialog(result);
        }
    }
}
