namespace Evmeto.RunbookStudio.Validators
{
    using FluentValidation;
    using Evmeto.RunbookStudio.ViewModels.Runbook;

    /// <summary>
    /// UpdateSmartConnectionViewModel validator.
    /// We need this validator as new connections can have N fields of different configurations.
    /// </summary>
    public class UpdateSmartConnectionValidator : AbstractValidator<UpdateSmartConnectionViewModel>
    {
        /// <summary>
        /// Updates check only the connection fields; name, tenant and type are not validated here.
        /// </summary>
        public UpdateSmartConnectionValidator()
        {
            this.RuleForEach(x => x.ConnectionFields)
                .SetValidator(new ConnectionFieldViewModelValidator());
        }
    }
}
