/*
 * Supplies the parameters for a runbook test job from the runbook's draft and validates them with
 * one validator that all instances share. A null runbook asset yields an empty parameter list
 * instead of a failure in the base constructor call.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Validators;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using DynamicData;
using System;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public class TestJobParametersViewModel : RunbookJobViewModelBase, ITestJobParametersViewModel
    {
        private static readonly TestJobParametersValidator Validator = new TestJobParametersValidator();

        public TestJobParametersViewModel(RunbookAsset runbookAsset, IMessageService messageService, IReadOnlyDictionary<string, string> values) : base(runbookAsset, runbookAsset?.Draft.Parameters ?? new List<Parameter>(), messageService, values)
        {
        }

        protected override async Task<ValidationResult> DoValidate()
        {
            // Runs the shared validator asynchronously against this instance and returns its
            // result.
            return await Validator.ValidateAsync(this);
        }
    }
}
