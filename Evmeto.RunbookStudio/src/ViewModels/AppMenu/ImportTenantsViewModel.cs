/*
 * Lets the user pick a JSON file and load tenants from it through the tenant service, passing the
 * Overwrite flag along. Browse only fills FilePath; DoSave does the load and DoValidate runs the
 * shared validator over this view model, both as SaveDialogWindowBase overrides.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using EnsureThat;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Validators;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu
{
	public sealed class ImportTenantsViewModel : SaveDialogWindowBase
	{
		private static readonly IValidator<ImportTenantsViewModel> Validator = new ImportTenantsValidator();
		private readonly IDialogService _dialogService;
		private readonly ITenantService _tenantService;
		private string _filePath;
		private bool _overwrite;

		public ImportTenantsViewModel(IDialogService dialogService, IMessageService messageService, ITenantService tenantService)
			: base(messageService)
		{
			_dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
			_tenantService = Ensure.Any.IsNotNull(tenantService, nameof(tenantService));

			Browse = ReactiveCommand.Create(OnBrowse);
			// Exceptions from the file dialog arrive on ThrownExceptions and are shown by
			// ShowError instead of reaching ReactiveUI's default handler.
			Browse.ThrownExceptions.Subscribe(ShowError);
		}

		public ReactiveCommand<Unit, Unit> Browse { get; }

		public string FilePath
		{
			get => _filePath;
			set => this.RaiseAndSetIfChanged(ref _filePath, value);
		}

		public bool Overwrite
		{
			get => _overwrite;
			set => this.RaiseAndSetIfChanged(ref _overwrite, value);
		}

		protected override Task<bool?> DoSave()
		{
			_tenantService.LoadFromFile(FilePath, Overwrite);
			// The load runs synchronously; the result is wrapped in a finished task to fit the
			// asynchronous hook.
			return Task.FromResult<bool?>(true);
		}

		protected override async Task<ValidationResult> DoValidate()
		{
			return await Validator.ValidateAsync(this);
		}

		private void OnBrowse()
		{
			var filePath = _dialogService.ShowOpenFileDialog(null, false, "JSON Files (*.json)|*.json|All Files (*.*)|*.*")
				.FirstOrDefault();

			// A null result leaves any earlier path in place.
			if (filePath != null)
			{
				FilePath = filePath;
			}
		}
	}
}
