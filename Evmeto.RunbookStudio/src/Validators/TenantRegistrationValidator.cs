/*
 * Validates the add-or-update tenant form: a non-empty name that is unique among existing tenants,
 * GUID-formatted tenant and application IDs, and an absolute redirect URI.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using System;
using System.Linq;

namespace Evmeto.RunbookStudio.Validators
{
    public sealed class TenantRegistrationValidator : AbstractValidator<AddOrUpdateTenantViewModel>
    {
        public TenantRegistrationValidator()
        {
            RuleFor(x => x.Name)
                .NotEmpty()
                .WithMessage("You must provide a valid name");

            RuleFor(x => x)
                .Must(vm => !vm.Tenants.Any(tenant => tenant.Name.Equals(vm.Name, StringComparison.OrdinalIgnoreCase)))
                .When(vm => vm.IsNewTenant && vm.Name.IsNotNullOrEmpty())
                .OverridePropertyName(nameof(AddOrUpdateTenantViewModel.Name))
                .WithMessage("You must provide a unique name.");

            RuleFor(x => x.TenantId)
                .Must(x => Guid.TryParse(x, out _))
                .WithMessage("You must provide a valid Tenant ID.");

            RuleFor(x => x.ApplicationId)
                .Must(x => Guid.TryParse(x, out _))
                .WithMessage("You must provide a valid Application ID.");

            RuleFor(x => x.Redirect)
                .Must(x => Uri.TryCreate(x, UriKind.Absolute, out _))
                .WithMessage("You must provide a value Redirect URI.");
        }
    }
}
