/*
 * Validates a runbook before it is uploaded to the automation account that IAzureService has
 * active at construction. A runbook may reuse an existing name only if the existing runbook has
 * the same RunbookType. A name with no lookup match must pass IsResourceNameUnique, and
 * IsRunbookUploadAllowed must permit the upload. Subclasses pull in the scripted or graphical
 * runbook rules through Include. The graphical one also validates the asset dependencies of each
 * activity.
 */
using EnsureThat;
using FluentValidation;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Resources;
using Evmeto.RunbookStudio.Services;

namespace Evmeto.RunbookStudio.Validators;

public abstract class UploadRunbookValidator<TRunbook> : AbstractValidator<TRunbook> where TRunbook : IRunbook
{
    private readonly IAzureService _azureService;

    protected AutomationAccount AutomationAccount { get; }

    protected UploadRunbookValidator(IAzureService azureService)
    {
        _azureService = Ensure.Any.IsNotNull(azureService, nameof(azureService));
        // The account is read once here, and every rule uses this stored value.
        AutomationAccount = azureService.ActiveAutomationAccount;

        // Rules with a When condition are skipped for empty names; the upload-allowed rule has no
        // condition and always runs.
        RuleFor(x => x)
            .Must(x => NotReplaceRunbookWithDifferentType(x))
            .When(x => x.Name.IsNotNullOrEmpty())
            .WithSeverity(Severity.Error)
            .WithState(_ => "Runbook")
            .WithMessage(x => ErrorMessages.InvalidRunbookTypeError.FormatWith(x.Name));

        RuleFor(x => x.Name)
            .Must(NotChangeRunbookNameCase)
            .When(x => x.Name.IsNotNullOrEmpty())
            .WithState(_ => "Runbook")
            .WithMessage(_ => ErrorMessages.UniqueNameRequired);

        RuleFor(x => x.Name)
            .Must(azureService.IsRunbookUploadAllowed)
            .WithSeverity(Severity.Error)
            .WithState(_ => "Runbook")
            .WithMessage(_ => ErrorMessages.StarterLicenseLimitExceeded);
    }

    private bool NotChangeRunbookNameCase(string name)
    {
        if (name.IsNullOrEmpty())
        {
            return true;
        }

        // if there is a non-case sensitive lookup then it's not a case change
        var foundByName = _azureService.LookupByName<RunbookAsset>(AutomationAccount, name);
        if (foundByName != null)
        {
            return true;
        }

        // if there is no non-case sensitive lookup then it must match case
        return _azureService.IsResourceNameUnique<RunbookAsset>(AutomationAccount, name);
    }

    private bool NotReplaceRunbookWithDifferentType(IRunbook runbook)
    {
        if (runbook.Name.IsNullOrEmpty())
        {
            return true;
        }

        var foundByName = _azureService.LookupByName<RunbookAsset>(AutomationAccount, runbook.Name);
        // A name not yet in the account passes. An existing name passes only when the types match,
        // so replacing a graphical runbook with a scripted one fails.
        return foundByName == null || foundByName.RunbookType == runbook.RunbookType;
    }
}

public sealed class UploadScriptedRunbookValidator : UploadRunbookValidator<IScriptedRunbook>
{
    public UploadScriptedRunbookValidator(IAzureService azureService)
        : base(azureService)
    {
        Include(new ScriptedRunbookValidator());
    }
}

public sealed class UploadGraphicalRunbookValidator : UploadRunbookValidator<IGraphicalRunbook>
{
    public UploadGraphicalRunbookValidator(IAzureService azureService)
        : base(azureService)
    {
        Include(new GraphicalRunbookValidator());

        // need to validate child activities
        var assetDependencyValidator = new RunbookAssetDependencyValidator(AutomationAccount, azureService);
        // The dependency validator uses the account stored by the base constructor, which has
        // already run by this point.
        RuleForEach(x => x.Activities).SetValidator(assetDependencyValidator);
    }
}
