/*
 * Requires a connection asset data source to name its connection asset, failing when
 * ConnectionName is null, empty or whitespace.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Validators
{
    public class ConnectionAssetDataSourceValidator : AbstractValidator<ConnectionAssetDataSource>
    {
        public ConnectionAssetDataSourceValidator()
        {
            RuleFor(x => x.ConnectionName)
                .NotEmpty()
                .WithMessage("You must specify a connection asset.");
        }
    }
}
