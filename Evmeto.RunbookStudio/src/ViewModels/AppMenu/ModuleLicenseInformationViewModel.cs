/*
 * Keeps a sorted, UI-bound list of the module licences held by the licence service and offers
 * commands to add a module licence file or request one. A DynamicData pipeline built in the
 * constructor feeds ModuleLicenses; its subscription is the only item in _cleanUp, so the list
 * stops updating once Dispose is called. A RunbookStudioException from the service is shown in an
 * error dialog; other exception types are not caught.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Exceptions;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models.Licensing;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu
{
	public sealed class ModuleLicenseInformationViewModel : ReactiveObject, IDisposable
	{
		private const string ModuleFileFilter = "Integration Module License (*.kaml)|*.kaml|All Files (*.*)|*.*";
		private readonly IDisposable _cleanUp;
		private readonly IDialogService _dialogService;
		private readonly ILicenseService _licenseService;
		private readonly ReadOnlyObservableCollection<SmartModuleLicense> _moduleLicenses;
		private SmartModuleLicense _activeModuleLicense;

		public ModuleLicenseInformationViewModel(IDialogService dialogService, ILicenseService licenseService)
		{
			_licenseService = Ensure.Any.IsNotNull(licenseService, nameof(licenseService));
			_dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));

			// Connect streams the current licences and later changes; Sort keeps them ascending by
			// ModuleName and re-sorts everything in one reset when a change set exceeds 50 items;
			// ObserveOn moves delivery to the UI thread before Bind applies changes to the
			// read-only collection, which is reloaded whole when a batch exceeds 25. Subscribe
			// starts the pipeline.
			var licenseSubscription = licenseService.SmartModuleLicenses.Connect()
				.Sort(SortExpressionComparer<SmartModuleLicense>.Ascending(x => x.ModuleName), SortOptions.None, resetThreshold: 50)
				.ObserveOn(RxApp.MainThreadScheduler)
				.Bind(out _moduleLicenses, 25)
				.Subscribe();

			AddLicense = ReactiveCommand.Create(OnAddLicense);
			RequestLicense = ReactiveCommand.Create(OnRequestLicense);


			_cleanUp = new CompositeDisposable(licenseSubscription);
		}

		public ReactiveCommand<Unit, Unit> AddLicense { get; }

		public ReactiveCommand<Unit, Unit> RequestLicense { get; }

		public SmartModuleLicense ActiveModuleLicense
		{
			get => _activeModuleLicense;
			set => this.RaiseAndSetIfChanged(ref _activeModuleLicense, value);
		}

		/// <summary>
		/// Opens the detail dialog for whichever licence is passed, which need not be
		/// ActiveModuleLicense.
		/// </summary>
		public void ShowLicenseInformation(SmartModuleLicense license)
		{
			_dialogService.ShowLicenseInformationDialog(license);
		}

		public ReadOnlyObservableCollection<SmartModuleLicense> ModuleLicenses => _moduleLicenses;

		public void Dispose()
		{
			_cleanUp.Dispose();
		}

		private void OnAddLicense()
		{
			try
			{
				var licenseFile = _dialogService.ShowOpenFileDialog(null, false, ModuleFileFilter).FirstOrDefault();
				if (licenseFile.IsNullOrEmpty())
				{
					return;
				}

				ApplicationStatus.IsBusy();
				_licenseService.AddModuleLicense(licenseFile);
			}
			catch (RunbookStudioException rsex)
			{
				_dialogService.ShowError(rsex.Message);
			}
		}

		private void OnRequestLicense()
		{
			try
			{
				ApplicationStatus.IsBusy();
				_licenseService.RequestModuleLicense();
			}
			catch (RunbookStudioException rsex)
			{
				_dialogService.ShowError(rsex.Message);
			}
		}
	}
}
