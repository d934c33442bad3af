/*
 * Shows the application licence state and two identifiers from the licence service, and offers
 * commands to add a licence file, request client or server licences and copy either identifier to
 * the clipboard. Every command handler follows one pattern: call ApplicationStatus.IsBusy,
 * delegate to the licence or file service, and turn a RunbookStudioException into an error dialog;
 * other exception types are not caught here. LicenseStatus follows the service through a
 * ReactiveUI subscription held in _cleanUp until Dispose.
 */
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Exceptions;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Services.Core;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu
{
	public sealed class AppLicenseInformationViewModel : RunbookStudioView
	{
		/// <summary>
		/// The filter is label and pattern pairs separated by bars; the first pair limits the
		/// choice to .kasl files.
		/// </summary>
		private const string RunbookStudioFileFilter = "Runbook Studio License (*.kasl)|*.kasl|All Files (*.*)|*.*";
		private readonly IFileService _fileService;
		private readonly IDialogService _dialogService;
		private readonly ILicenseService _licenseService;
		private readonly ObservableAsPropertyHelper<AppLicenseStatus> _appLicenseStatus;
		private readonly CompositeDisposable _cleanUp = new CompositeDisposable();

		public AppLicenseInformationViewModel(IDialogService dialogService, IFileService fileService, ILicenseService licenseService, IMessageService messageService)
			: base(messageService)
		{
			_licenseService = Ensure.Any.IsNotNull(licenseService, nameof(licenseService));
			_fileService = Ensure.Any.IsNotNull(fileService, nameof(fileService));
			_dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));

			// WhenAnyValue follows the service's AppLicenseStatus through property-change
			// notifications and ToProperty republishes each value as LicenseStatus, whenever the
			// service raises a change for it.
			_appLicenseStatus = this.WhenAnyValue(x => x._licenseService.AppLicenseStatus)
				.ToProperty(this, x => x.LicenseStatus)
				.DisposeWith(_cleanUp);

			AddLicense = ReactiveCommand.Create(OnAddLicense);
			RequestClientLicense = ReactiveCommand.Create(OnRequestClientLicense);
			RequestServerLicense = ReactiveCommand.Create(OnRequestServerLicense);
			CopyServerIdToClipboard = ReactiveCommand.Create(OnCopyServerIdToClipboard);
			CopyClientIdToClipboard = ReactiveCommand.Create(OnCopyClientIdToClipboard);
		}

		/// <summary>
		/// Read from the service on each get; nothing in this class raises a change notification
		/// for it.
		/// </summary>
		public string ClientId => _licenseService.FingerPrint;

		public string ServerId => _licenseService.SystemId.ToString("D");

		public AppLicenseStatus LicenseStatus => _appLicenseStatus.Value;

		public ReactiveCommand<Unit, Unit> AddLicense { get; }

		public ReactiveCommand<Unit, Unit> CopyClientIdToClipboard { get; }

		public ReactiveCommand<Unit, Unit> CopyServerIdToClipboard { get; }

		public ReactiveCommand<Unit, Unit> RequestClientLicense { get; }

		public ReactiveCommand<Unit, Unit> RequestServerLicense { get; }

		protected override void Dispose(bool disposing)
		{
			// Releases the LicenseStatus subscription before the base class cleans up.
			_cleanUp?.Dispose();
			base.Dispose(disposing);
		}

		private void OnAddLicense()
		{
			try
			{
				// FirstOrDefault yields null when the dialog returns no path, and the check below
				// then leaves without touching the licence service.
				var licenseFile = _dialogService.ShowOpenFileDialog(null, false, RunbookStudioFileFilter).FirstOrDefault();
				if (licenseFile.IsNullOrEmpty())
				{
					return;
				}

				ApplicationStatus.IsBusy();
				_licenseService.AddApplicationLicense(licenseFile);
			}
			catch (RunbookStudioException rsex)
			{
				_dialogService.ShowError(rsex.Message);
			}
		}

		private void OnCopyClientIdToClipboard()
		{
			try
			{
				ApplicationStatus.IsBusy();
				_fileService.CopyTextToClipboard(ClientId);
			}
			catch (RunbookStudioException rsex)
			{
				_dialogService.ShowError(rsex.Message);
			}
		}

		private void OnCopyServerIdToClipboard()
		{
			try
			{
				ApplicationStatus.IsBusy();
				_fileService.CopyTextToClipboard(ServerId);
			}
			catch (RunbookStudioException rsex)
			{
				_dialogService.ShowError(rsex.Message);
			}
		}

		private void OnRequestClientLicense()
		{
			try
			{
				ApplicationStatus.IsBusy();
				_licenseService.RequestClientLicense();
			}
			catch (RunbookStudioException rsex)
			{
				_dialogService.ShowError(rsex.Message);
			}
		}

		private void OnRequestServerLicense()
		{
			try
			{
				ApplicationStatus.IsBusy();
				_licenseService.RequestServerLicense();
			}
			catch (RunbookStudioException rsex)
			{
				_dialogService.ShowError(rsex.Message);
			}
		}
	}
}
