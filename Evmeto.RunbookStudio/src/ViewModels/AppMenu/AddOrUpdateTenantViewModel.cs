/*
 * Backs a dialog that creates or edits a Tenant. The constructor copies the given tenant into
 * editable string properties, or starts from a fresh Tenant when none is passed. The DoValidate
 * and DoSave overrides check those strings and then write them back into the same Tenant before
 * handing it to the tenant service. The service's tenant list stays bound into Tenants until
 * Dispose.
 */
namespace Evmeto.RunbookStudio.ViewModels.AppMenu
{
    using System;
    using System.Collections.ObjectModel;
    using DynamicData.Binding;
    using FluentValidation;
    using FluentValidation.Results;
    using Evmeto.RunbookStudio.Validators;
    using DynamicData;
    using EnsureThat;
    using JetBrains.Annotations;
    using Evmeto.RunbookStudio.Interfaces;
    using Evmeto.RunbookStudio.Models;
    using ReactiveUI;
    using System.Globalization;
    using System.Threading.Tasks;

    [UsedImplicitly]
    public sealed class AddOrUpdateTenantViewModel : SaveDialogWindowBase
    {
        /// <summary>
        /// One validator instance is shared by every dialog. It validates the view model itself, so
        /// its rules see the strings as typed rather than the Tenant fields.
        /// </summary>
        private static readonly IValidator<AddOrUpdateTenantViewModel> Validator = new TenantRegistrationValidator();
        private readonly IDisposable _cleanUp;
        private readonly ReadOnlyObservableCollection<Tenant> _tenants;
        private readonly ITenantService _tenantService;
        private string _name;
        private string _tenantId;
        private string _applicationId;
        private string _redirect;

        public AddOrUpdateTenantViewModel(IUserOptions options, IMessageService messagService, ITenantService tenantsService, Tenant tenant = null)
            : base(messagService)
        {
            Ensure.Any.IsNotNull(options, nameof(options));
            _tenantService = Ensure.Any.IsNotNull(tenantsService, nameof(tenantsService));

            // Bind keeps _tenants in step with the service's collection. The subscription lives in
            // _cleanUp until Dispose.
            _cleanUp = tenantsService.Connect().Bind(out _tenants)
                .Subscribe();

            // Add mode gets a new Tenant, so Tenant is never null and DoSave can always write into
            // it.
            Tenant = tenant ?? new Tenant();

            // Setting the fields inside SuppressChangeNotifications means the initial load raises
            // no PropertyChanged events.
            using (SuppressChangeNotifications())
            {
                IsNewTenant = tenant == null;
                Name = Tenant.Name;
                // A new tenant starts with an empty field instead of its default DirectoryId.
                // Format "D" gives the hyphenated 36-character GUID form.
                TenantId = !IsNewTenant ? Tenant.DirectoryId.ToString("D", CultureInfo.InvariantCulture) : string.Empty;
                // ApplicationId is nullable here, and null shows as an empty string.
                ApplicationId = Tenant.ApplicationId?.ToString("D", CultureInfo.InvariantCulture) ?? string.Empty;
                Redirect = Tenant.RedirectUri;
                IsNewTenant = tenant == null;
            }
        }

        [UsedImplicitly]
        public Tenant Tenant { get; }

        public ReadOnlyObservableCollection<Tenant> Tenants => _tenants;

        public bool IsNewTenant { get; }

        public string Name
        {
            get => _name;
            set => this.RaiseAndSetIfChanged(ref _name, value);
        }

        public string TenantId
        {
            get => _tenantId;
            set => this.RaiseAndSetIfChanged(ref _tenantId, value);
        }

        public string ApplicationId
        {
            get => _applicationId;
            set => this.RaiseAndSetIfChanged(ref _applicationId, value);
        }

        public string Redirect
        {
            get => _redirect;
            set => this.RaiseAndSetIfChanged(ref _redirect, value);
        }

        /// <summary>
        /// Guid.Parse throws FormatException on text that is not a GUID, including an empty string,
        /// so both IDs must parse here. ApplicationId is always stored as a value, even if it was
        /// null before.
        /// </summary>
        protected override Task<bool?> DoSave()
        {
            Tenant.Name = Name;
            Tenant.DirectoryId = Guid.Parse(TenantId);
            Tenant.ApplicationId = Guid.Parse(ApplicationId);
            Tenant.RedirectUri = Redirect;

            _tenantService.AddOrUpdate(Tenant);

            return Task.FromResult<bool?>(true);
        }

        protected override async Task<ValidationResult> DoValidate()
        {
            return await Validator.ValidateAsync(this);
        }

        /// <summary>
        /// The tenant binding is released before the base class disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _cleanUp.Dispose();
            base.Dispose(disposing);
        }
    }
}
