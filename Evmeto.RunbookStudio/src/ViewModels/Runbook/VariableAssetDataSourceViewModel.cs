/*
 * Edits a data source that names an automation variable. AutomationAccount follows the Azure
 * service's active account. Variables holds the sorted names of available variable assets whose
 * parent is that account, updated on the main thread. After 250 ms without VariableName edits,
 * DataSource is replaced by a new instance built from the name, plus the variable's data type when
 * the account has it. Validation checks DataSource, and Dispose releases the account binding and
 * the variable list subscription together.
 */
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using JetBrains.Annotations;
using Evmeto.IntegrationModule.Common.Extensions;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Validators;
using System.Reactive.Subjects;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    [UsedImplicitly]
    public sealed class VariableAssetDataSourceViewModel : DataSourceViewModelBase<VariableAssetDataSource>
    {
        private static readonly IValidator<VariableAssetDataSource> Validator = new VariableAssetDataSourceValidator();

        private readonly IAzureService _azureService;

        private readonly IDisposable _cleanUp;

        private AutomationAccount _automationAccount;
        private string _variableName;

        private readonly ReadOnlyObservableCollection<string> _variables;

        public VariableAssetDataSourceViewModel(VariableAssetDataSource dataSource, IAzureService azureService, IMessageService messageService)
            : base(dataSource, messageService)
        {
            _azureService = EnsureArg.IsNotNull(azureService, nameof(azureService));

            VariableName = DataSource.VariableName;

            // Binds the service's active account into AutomationAccount, whose changes feed the
            // filter below.
            var automationAccountObserver = this.WhenAnyValue(x => x._azureService.ActiveAutomationAccount)
                .BindTo(this, x => x.AutomationAccount);

            var filter = this.WhenAnyValue(x => x.AutomationAccount)
                .Select(BuildFilter);

            // Each account change yields a new predicate, so the list switches to the new
            // account's variables. The 25 passed to Bind makes larger change sets reset the
            // collection instead of applying item by item.
            var variableSubscription = _azureService.Connect<VariableAsset>(x => x.IsAvailable())
                .Filter(filter, true)
                .Transform(x => x.Name)
                .Sort(SortExpressionComparer<string>.Ascending(x => x))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _variables, 25)
                .Subscribe();

            // Skip(1) avoids rebuilding DataSource from the name that was just copied out of it.
            this.WhenAnyValue(x => x.VariableName)
                .Skip(1)
                .Throttle(TimeSpan.FromMilliseconds(250), RxApp.MainThreadScheduler)
                .Select(CreateDataSource)
                .BindTo(this, x => x.DataSource);

            _cleanUp = new CompositeDisposable(automationAccountObserver, variableSubscription);
        }

        public AutomationAccount AutomationAccount
        {
            get => _automationAccount;
            set => this.RaiseAndSetIfChanged(ref _automationAccount, value);
        }

        public string VariableName
        {
            // Never returns null; a null field is replaced by an empty string without raising a
            // change notification.
            get => _variableName ?? (_variableName = string.Empty);
            set => this.RaiseAndSetIfChanged(ref _variableName, value);
        }

        public ReadOnlyObservableCollection<string> Variables => _variables;

        protected override void Dispose(bool disposing)
        {
            _cleanUp?.Dispose();
            base.Dispose(disposing);
        }

        protected override ValidationResult DoValidate()
        {
            return Validator.Validate(DataSource);
        }

        /// <summary>
        /// With no account, the predicate compares ParentId with null.
        /// </summary>
        private static Func<CloudResource, bool> BuildFilter(AutomationAccount automationAccount)
        {
            // ReSharper disable once ConvertToLambdaExpression
            return (CloudResource variable) => variable.ParentId == automationAccount?.Id;
        }

        private VariableAssetDataSource CreateDataSource(string name)
        {
            // An empty name produces a blank data source.
            if (name.IsNullOrEmpty())
            {
                return new VariableAssetDataSource();
            }

            var asset = _azureService.LookupByName<VariableAsset>(_automationAccount, name);

            // A name not found in the account is kept, but with no type name.
            if (asset == null)
            {
                return new VariableAssetDataSource(name);
            }

            // The type name is the full name of the asset's data type, or empty when none is
            // known.
            var type = asset.GetDataType()?.FullName ?? string.Empty;
            return new VariableAssetDataSource(name)
            {
                TypeName = type
            };
        }
    }
}
