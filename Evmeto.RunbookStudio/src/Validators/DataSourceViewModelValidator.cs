/*
 * Checks whether a data source view model's DataSource is configured well enough to use. A custom
 * rule passes the data source to a private visitor. The visitor's Visit overload for the concrete
 * source type returns either no value or one ValidationFailure, and any returned failure is added
 * to the context. This rule therefore adds at most one failure per validation. Each source type
 * requires different fields, and some types pass without any check.
 */
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Validators
{
    public sealed class DataSourceViewModelValidator : AbstractValidator<IDataSourceViewModel>
    {
        public DataSourceViewModelValidator()
        {
            RuleFor(x => x.DataSource).Custom(MustConfigure);
        }

        /// <summary>
        /// Acts as the Custom callback for DataSource. Accept dispatches to the Visit overload for
        /// the source's runtime type, and a failure is reported only when the result holds a value.
        /// </summary>
        private static void MustConfigure(IDataSource dataSource, ValidationContext<IDataSourceViewModel> context)
        {
            var visitor = new Visitor();
            var result = dataSource.Accept(visitor);

            if (result.HasValue)
            {
                context.AddFailure(result.Value);
            }
        }

        /// <summary>
        /// Maps each data source type to its own check. Every overload returns Optional.None when
        /// the source is acceptable. Most checks fail only when a single name or text field is null
        /// or empty.
        /// </summary>
        private class Visitor : IDataSourceVisitor<DynamicData.Kernel.Optional<ValidationFailure>>
        {
            public DynamicData.Kernel.Optional<ValidationFailure> Visit(ActivityOutputDataSource dataSource)
            {
                if (dataSource.ActivityName.IsNullOrEmpty())
                    return CreateFailure("You must specify an activity.");


                return DynamicData.Kernel.Optional<ValidationFailure>.None;
            }

            public DynamicData.Kernel.Optional<ValidationFailure> Visit(CertificateAssetDataSource dataSource)
            {
                if (dataSource.CertificateName.IsNullOrEmpty())
                    return CreateFailure("You must specify a certificate.");


                return DynamicData.Kernel.Optional<ValidationFailure>.None;
            }

            /// <summary>
            /// All failing overloads share this helper, so each failure has an empty string as its
            /// property name and differs only in its message.
            /// </summary>
            private static ValidationFailure CreateFailure(string errorMessage)
            {
                return new ValidationFailure(string.Empty, errorMessage);
            }

            public DynamicData.Kernel.Optional<ValidationFailure> Visit(ConnectionAssetDataSource dataSource)
            {
                if (dataSource.ConnectionName.IsNullOrEmpty())
                    return CreateFailure("You must specify a connection asset.");

                return DynamicData.Kernel.Optional<ValidationFailure>.None;
            }

            public DynamicData.Kernel.Optional<ValidationFailure> Visit(ConstantValueDataSource dataSource)
            {
                var value = dataSource.Value;
                // A null value fails, and so does a value whose ToString yields an empty string.
                // For example, a value of 0 passes because it prints as "0", while an empty string
                // value fails.
                if (value == null || value.ToString().IsNullOrEmpty())
                    return CreateFailure("You must specify a value.");

                return DynamicData.Kernel.Optional<ValidationFailure>.None;
            }

            public DynamicData.Kernel.Optional<ValidationFailure> Visit(CredentialAssetDataSource dataSource)
            {
                if (dataSource.CredentialName.IsNullOrEmpty())
                    return CreateFailure("You must specify a credential asset.");

                return DynamicData.Kernel.Optional<ValidationFailure>.None;
            }

            /// <summary>
            /// Passes with no check, whereas an empty value in a ConstantValueDataSource fails.
            /// </summary>
            public DynamicData.Kernel.Optional<ValidationFailure> Visit(EmptyStringConstantValueDataSource dataSource)
            {
                return DynamicData.Kernel.Optional<ValidationFailure>.None;
            }

            /// <summary>
            /// Also passes unconditionally, whereas a null value in a ConstantValueDataSource
            /// fails.
            /// </summary>
            public DynamicData.Kernel.Optional<ValidationFailure> Visit(NullConstantValueDataSource dataSource)
            {
                return DynamicData.Kernel.Optional<ValidationFailure>.None;
            }

            public DynamicData.Kernel.Optional<ValidationFailure> Visit(RunbookParameterDataSource dataSource)
            {
                if (dataSource.ParameterName.IsNullOrEmpty())
                    return CreateFailure("You must specify a runbook parameter.");

                return DynamicData.Kernel.Optional<ValidationFailure>.None;
            }

            public DynamicData.Kernel.Optional<ValidationFailure> Visit(PowerShellExpressionDataSource dataSource)
            {
                if (dataSource.Expression.IsNullOrEmpty())
                    return CreateFailure("You must provide a PowerShell expression.");
                
                return DynamicData.Kernel.Optional<ValidationFailure>.None;
            }

            public DynamicData.Kernel.Optional<ValidationFailure> Visit(VariableAssetDataSource dataSource)
            {
                if (dataSource.VariableName.IsNullOrEmpty())
                    return CreateFailure("You must specify a variable asset.");


                return DynamicData.Kernel.Optional<ValidationFailure>.None;
            }

            /// <summary>
            /// The only overload that always fails, and it inspects no field, so any operand still
            /// holding a NullDataSource is reported.
            /// </summary>
            public DynamicData.Kernel.Optional<ValidationFailure> Visit(NullDataSource dataSource)
            {
                return CreateFailure("You must configure the operand.");
            }

            /// <summary>
            /// No field of a retry data source is checked, so it always passes.
            /// </summary>
            public DynamicData.Kernel.Optional<ValidationFailure> Visit(RetryDataDataSource dataSource)
            {
                return DynamicData.Kernel.Optional<ValidationFailure>.None;
            }
        }
    }
}
