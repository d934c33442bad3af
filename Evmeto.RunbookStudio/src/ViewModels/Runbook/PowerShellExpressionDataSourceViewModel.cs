/*
 * Edits a PowerShell expression data source as text. Code starts from the stored expression. After
 * each edit and 250 ms without further typing, DataSource is replaced by a new instance built from
 * the text. DoValidate performs the same replacement first, so validation never sees a stale
 * expression while the throttle is pending. The context menu comes from a builder given the
 * runbook element and the file service.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Validators;
using EnsureThat;
using Infragistics.Controls.Menus;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public class PowerShellExpressionDataSourceViewModel : DataSourceViewModelBase<PowerShellExpressionDataSource>
    {
        /// <summary>
        /// Static, so every instance of this view model shares one validator.
        /// </summary>
        private static readonly IValidator<PowerShellExpressionDataSource> Validator = new PowerShellExpressionDataSourceValidator();
        private string _code;

        public PowerShellExpressionDataSourceViewModel(PowerShellExpressionDataSource dataSource, RunbookElement runbookElement, IFileService fileService, IMessageService messageService)
            : base(dataSource, messageService)
        {
            Ensure.Any.IsNotNull(runbookElement, nameof(runbookElement));
            Ensure.Any.IsNotNull(fileService, nameof(fileService));

            Code = DataSource.Expression;

            var menuBuilder = new PowerShellMenuBuilder(runbookElement, fileService);
            ContextMenu = menuBuilder.BuildContextMenu(null);

            // Skip(1) ignores the value set just above, so loading the stored expression does not
            // replace the data source.
            this.WhenAnyValue(x => x.Code)
                .Skip(1)
                .Throttle(TimeSpan.FromMilliseconds(250), RxApp.MainThreadScheduler)
                .Subscribe(x => DataSource = new PowerShellExpressionDataSource(x));
        }

        public string Code
        {
            get => _code;
            set => this.RaiseAndSetIfChanged(ref _code, value);
        }

        public XamContextMenu ContextMenu { get; }

        /// <summary>
        /// Brings the data source up to date with the current text, then validates it.
        /// </summary>
        protected override ValidationResult DoValidate()
        {
            if (DataSource.Expression != Code)
            {
                DataSource = new PowerShellExpressionDataSource(Code);
            }

            return Validator.Validate(DataSource);
        }
    }
}
