/*
 * Validates any IDataSource by choosing the validator for its concrete type and copying that
 * validator's failures into the current result. The constructor builds one instance of each
 * type-specific validator, and every call reuses them. The single custom rule runs on the whole
 * object and passes it to DoValidation, which switches on the runtime type. Each returned failure
 * is then added to the caller's context, so property names and messages arrive exactly as the
 * inner validator set them.
 */
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Validators
{
    public sealed class DataSourceValidator : AbstractValidator<IDataSource>
    {
        private readonly ActivityOutputDataSourceValidator _activityOutputValidator;
        private readonly CertificateAssetDataSourceValidator _certificateAssetValidator;
        private readonly CredentialAssetDataSourceValidator _credentialAssetValidator;
        private readonly ConnectionAssetDataSourceValidator _connectionAssetValidator;
        private readonly ConstantValueDataSourceValidator _constantValueDataSourceValidator;
        private readonly VariableAssetDataSourceValidator _variableAssetValidator;
        private readonly RunbookParameterDataSourceValidator _runbookParameterDataSourceValidator;
        private readonly PowerShellExpressionDataSourceValidator _powerShellExpressionDataSourceValidator;

        public DataSourceValidator()
        {
            _activityOutputValidator = new ActivityOutputDataSourceValidator();
            _certificateAssetValidator = new CertificateAssetDataSourceValidator();
            _constantValueDataSourceValidator = new ConstantValueDataSourceValidator();
            _connectionAssetValidator = new ConnectionAssetDataSourceValidator();
            _credentialAssetValidator = new CredentialAssetDataSourceValidator();
            _constantValueDataSourceValidator = new ConstantValueDataSourceValidator();
            _powerShellExpressionDataSourceValidator = new PowerShellExpressionDataSourceValidator();
            _runbookParameterDataSourceValidator = new RunbookParameterDataSourceValidator();
            _variableAssetValidator = new VariableAssetDataSourceValidator();

            // The rule validates the object itself rather than a property, which lets it hand the
            // whole data source to the type switch.
            RuleFor(x => x).Custom(Validate);
        }

        private void Validate(IDataSource dataSource, ValidationContext<IDataSource> context)
        {
            foreach (ValidationFailure failure in DoValidation(dataSource).Errors)
            {
                // Adding the existing failure object keeps the property name, message and custom
                // state that the inner validator gave it.
                context.AddFailure(failure);
            }
        }

        private ValidationResult DoValidation(IDataSource dataSource)
        {
            // Cases match on runtime type and the first matching case wins. A subclass of a listed
            // type goes to that type's validator.
            switch (dataSource)
            {
                case ActivityOutputDataSource activityOutput:
                    return _activityOutputValidator.Validate(activityOutput);
                case CertificateAssetDataSource certificateAsset:
                    return _certificateAssetValidator.Validate(certificateAsset);
                case ConnectionAssetDataSource connectionAsset:
                    return _connectionAssetValidator.Validate(connectionAsset);
                case ConstantValueDataSource constantValue:
                    return _constantValueDataSourceValidator.Validate(constantValue);
                case CredentialAssetDataSource credentialAsset:
                    return _credentialAssetValidator.Validate(credentialAsset);
                case PowerShellExpressionDataSource powerShellExpression:
                    return _powerShellExpressionDataSourceValidator.Validate(powerShellExpression);
                case RunbookParameterDataSource runbookParameter:
                    return _runbookParameterDataSourceValidator.Validate(runbookParameter);
                case VariableAssetDataSource variableAsset:
                    return _variableAssetValidator.Validate(variableAsset);
                default:
                    // Any other data source type, and also null, matches no case and gets an empty
                    // result, which counts as valid.
                    return new ValidationResult();
            }
        }
    }
}
