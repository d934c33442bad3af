/*
 * View model for a data source that reads its value from a runbook parameter. The runbook's
 * parameters are copied and sorted by name at construction. The data source's current
 * ParameterName preselects a parameter by ordinal, case-sensitive match. Each later selection
 * replaces DataSource with a new object holding the chosen parameter's name and type name, which
 * DoValidate checks with the shared validator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using EnsureThat;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Validators;
using ReactiveUI;
using Evmeto.RunbookStudio.Interfaces;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public sealed class RunbookParameterDataSourceViewModel : DataSourceViewModelBase<RunbookParameterDataSource>
    {
        private readonly List<RunbookParameter> _parameters;
        private RunbookParameter _selectedParameter;

        public RunbookParameterDataSourceViewModel(RunbookParameterDataSource dataSource,
                                                   IGraphicalRunbook runbook,
                                                   IMessageService messageService) : base(dataSource, messageService)
        {
            Ensure.Any.IsNotNull(runbook, nameof(runbook));

            // This is a one-time snapshot, so parameters added to the runbook afterwards do not
            // appear in the list.
            _parameters = new List<RunbookParameter>(runbook.Parameters.OrderBy(x => x.Name));
            // When no parameter matches, for example after the named parameter has been deleted,
            // FirstOrDefault gives null and nothing is selected.
            SelectedParameter = _parameters.FirstOrDefault(x => x.Name.Equals(DataSource.ParameterName, StringComparison.Ordinal));

            // Skip(1) drops the preselection above, so constructing the view model leaves the
            // existing data source untouched.
            this.WhenAnyValue(x => x.SelectedParameter)
                .Skip(1)
                .Select(x => new RunbookParameterDataSource { ParameterName = x.Name, TypeName = x.TypeName })
                .BindTo(this, x => x.DataSource);
        }

        public IEnumerable<RunbookParameter> Parameters
        {
            get { return _parameters; }
        }

        public RunbookParameter SelectedParameter
        {
            get { return _selectedParameter; }
            set { this.RaiseAndSetIfChanged(ref _selectedParameter, value); }
        }

        protected override ValidationResult DoValidate()
        {
            return Validator.Validate(DataSource);
        }

        /// <summary>
        /// This is static, so one validator instance is shared by every view model of this type.
        /// </summary>
        private static readonly IValidator<RunbookParameterDataSource> Validator = new RunbookParameterDataSourceValidator();
    }
}
