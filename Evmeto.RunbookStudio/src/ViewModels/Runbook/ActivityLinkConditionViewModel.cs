/*
 * Edits the run condition of one activity link and writes every accepted change back to the parent
 * link as a new ConditionalExpression, never by changing the current one. The condition is either
 * free PowerShell text or a graphical condition built in a dialog; the graphical one is turned
 * into PowerShell text that is shown in the same text property. Typed text is throttled and
 * applied only while the condition is not graphical. Toggling the enabled flag copies the parent's
 * current condition with the new flag. Reset returns the link to a blank, enabled, text condition.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData.Kernel;
using EnsureThat;
using Infragistics.Controls.Menus;
using Evmeto.IntegrationModule.Common.Extensions;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public class ActivityLinkConditionViewModel : GroupViewModel
    {
        /// <summary>
        /// Builds the PowerShell context menu for the editor from the parent's model; this class
        /// owns it and disposes it.
        /// </summary>
        readonly PowerShellMenuBuilder _menuBuilder;
        readonly IActivityLinkViewModel _parent;
        readonly IDialogService _dialogService;
        readonly IFileService _fileService;

        /// <summary>
        /// Last condition written to the parent; OnShowConditionEditor reads its graphical part to
        /// seed the dialog.
        /// </summary>
        ConditionalExpression _conditionalExpression;
        string _powerShellExpression;
        bool _isGraphicalCondition;
        bool _isConditionEnabled;

        public ActivityLinkConditionViewModel(IActivityLinkViewModel parent, IDialogService dialogService, IFileService fileService, IMessageService messageService)
            : base(messageService, "Condition")
        {
            _dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
            _parent = Ensure.Any.IsNotNull(parent, nameof(parent));
            _fileService = Ensure.Any.IsNotNull(fileService, nameof(fileService));
            _menuBuilder = new PowerShellMenuBuilder(_parent.Model, _fileService);

            Icon = Glyphs.LinkLarge;

            _conditionalExpression = parent.Condition;
            PowerShellExpression = _conditionalExpression.Expression;
            IsConditionEnabled = _conditionalExpression.IsEnabled;
            // A condition counts as graphical whenever it carries a GraphicalCondition object,
            // even if its text was edited elsewhere.
            IsGraphicalCondition = _conditionalExpression.GraphicalCondition.IsNotNull();

            var isConditionEnabledObs = this.WhenAnyValue(x => x.IsConditionEnabled);
            // Both commands can run only while the condition is enabled, because they share the
            // IsConditionEnabled observable as their can-execute.
            ShowConditionEditor = ReactiveCommand.Create(OnShowConditionEditor, isConditionEnabledObs);
            Reset = ReactiveCommand.Create(OnReset, isConditionEnabledObs);

            // Skip(1) drops the value WhenAnyValue emits on subscribe, so loading the existing
            // expression does not rewrite the parent's condition. The Where runs after throttling,
            // so it checks IsGraphicalCondition when the settled text arrives, not when it was
            // typed.
            this.WhenAnyValue(x => x.PowerShellExpression)
                .Skip(1)
                .ThrottleUserInput()
                .Where(_ => !IsGraphicalCondition)
                .Subscribe(OnPowerShellConditionChanged);

            // Skip(1) again stops the initial enabled value from replacing the parent's condition
            // at construction.
            this.WhenAnyValue(x => x.IsConditionEnabled).Skip(1).Subscribe(OnConditionEnabled);
        }

        public bool IsConditionEnabled
        {
            get => _isConditionEnabled;
            set => this.RaiseAndSetIfChanged(ref _isConditionEnabled, value);
        }

        public bool IsGraphicalCondition
        {
            get => _isGraphicalCondition;
            private set => this.RaiseAndSetIfChanged(ref _isGraphicalCondition, value);
        }

        public string PowerShellExpression
        {
            get => _powerShellExpression;
            set => this.RaiseAndSetIfChanged(ref _powerShellExpression, value);
        }

        public ReactiveCommand<Unit, Unit> Reset { get; }
        public ReactiveCommand<Unit, Unit> ShowConditionEditor { get; }

        public void UpdateContextMenu(XamContextMenu contextMenu)
        {
            // When the condition is disabled the menu is left as it was, with no PowerShell items
            // added.
            if (IsConditionEnabled)
                _menuBuilder.BuildContextMenu(contextMenu);
        }

        void OnConditionEnabled(bool isEnabled)
        {
            // Built from the parent's current condition rather than from _conditionalExpression,
            // and only IsEnabled is set, so the parent's latest condition is kept apart from the
            // flag.
            _conditionalExpression = new ConditionalExpression(_parent.Condition)
            {
                IsEnabled = isEnabled
            };
            _parent.Condition = _conditionalExpression;
        }

        void OnPowerShellConditionChanged(string code)
        {
            // Every settled text edit yields an enabled, text-only condition.
            _conditionalExpression = new ConditionalExpression(code, true);

            _parent.Condition = _conditionalExpression;
        }

        void OnReset()
        {
            // Cleared before the text, so that if the text was not already empty the change to
            // empty passes the graphical filter and also reaches OnPowerShellConditionChanged
            // after the throttle.
            IsGraphicalCondition = false;
            PowerShellExpression = string.Empty;

            _conditionalExpression = new ConditionalExpression {IsEnabled = true};

            _parent.Condition = _conditionalExpression;
        }

        void OnShowConditionEditor()
        {
            // Opens the builder on the existing graphical condition, or on a new comparison
            // condition when the link has none.
            IGraphicalCondition graphicalCondition = _conditionalExpression.GraphicalCondition ??
                new GraphicalComparisonCondition();

            Optional<IGraphicalCondition> result = _dialogService.ShowActivityLinkConditionBuilder(_parent,
                graphicalCondition);

            // No value means the dialog was cancelled, and the link is left as it was.
            if (!result.HasValue)
                return;

            // Set before the generated text is assigned, so the throttled text handler ignores
            // that text and does not replace the graphical condition with a text-only one.
            IsGraphicalCondition = true;

            string expression = PowerShellConditionGenerator.Generate(result.Value);

            _conditionalExpression = new ConditionalExpression
            {
                GraphicalCondition = result.Value,
                Expression = expression,
                IsEnabled = true
            };
            _parent.Condition = _conditionalExpression;

            PowerShellExpression = expression;
        }

        protected override void Dispose(bool disposing)
        {
            _menuBuilder?.Dispose();
            base.Dispose(disposing);
        }
    }
}
