/*
 * Base view model for one element of a graphical runbook. It wraps a RunbookElement model, copies
 * the model's name, description, enabled flag and stroke colour into bindable properties, and
 * writes later edits back to the model. Edits to any property without the NoChangeTracking
 * attribute pass through ThrottleUserInput and then mark both the element and its runbook as
 * changed. ValidationResult follows the owning runbook's result, passed through WithState with
 * this element's model, and drives IsValid. Refresh runs the subclass's DoRefresh, revalidates the
 * runbook and opens the element's task screen, while Remove is left to the subclass.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using EnsureThat;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Common.Exceptions;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Properties;
using Evmeto.RunbookStudio.Validators;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public abstract class RunbookElementViewModelBase : ReactiveObject, IRunbookElementViewModel
    {
        private readonly ObservableAsPropertyHelper<bool> _isValid;
        private readonly IMessageService _messageService;
        private readonly ObservableAsPropertyHelper<ValidationResult> _validationResult;
        private string _description;
        private bool _isChanged;
        private bool _isEnabled;
        private bool _isLoaded;
        private string _label;
        private int _selectedGroupIndex;
        private Color? _strokeColor;

        protected RunbookElementViewModelBase(IGraphicalRunbookViewModel runbook, RunbookElement model, IMessageService messageService)
        {
            Runbook = Ensure.Any.IsNotNull(runbook, nameof(runbook));
            Model = Ensure.Any.IsNotNull(model, nameof(model));
            _messageService = Ensure.Any.IsNotNull(messageService, nameof(messageService));

            // These are set before the bindings below are created. Each WhenAnyValue first emits
            // these model values, and Skip(1) drops that emission, so the model is only written
            // after a later edit.
            Label = model.Name;
            Description = model.Description;
            IsEnabled = model.IsEnabled;
            // This assigns the backing field directly, so no change notification is raised during
            // construction.
            _strokeColor = (Color?)ColorConverter.ConvertFromString(model.StrokeColor);

            // OnRefresh catches only RunbookStudioException. Any other exception from DoRefresh
            // surfaces through the command itself.
            Refresh = ReactiveCommand.CreateFromTask(OnRefresh);
            Remove = ReactiveCommand.Create(OnRemove);

            // Model updates on change
            this.WhenAnyValue(x => x.Label)
                .Skip(1)
                .BindTo(Model, x => x.Name);

            this.WhenAnyValue(x => x.Label)
                .Skip(1)
                .BindTo(Model, x => x.Name);

            this.WhenAnyValue(x => x.Description)
                .Skip(1)
                .BindTo(Model, x => x.Description);

            // A null colour yields a null string, so clearing the colour
            // clears the model's value.
            this.WhenAnyValue(x => x.StrokeColor)
                .Skip(1)
                .Select(x => x?.ToString())
                .BindTo(Model, x => x.StrokeColor);

            this.WhenAnyValue(x => x.IsEnabled)
                .Skip(1)
                .BindTo(Model, x => x.IsEnabled);

            // When we change something, the object has changed.
            Changed
                .Where(x => IsTracked(x.PropertyName))
                .ThrottleUserInput()
                .Subscribe(x =>
                {
                    // This runs on the output of ThrottleUserInput, not on each raw change
                    // notification. It marks the runbook as changed as well as this element.
                    MarkChanged();
                });

            // Pass on the runbook's validation result
            _validationResult = this.WhenAnyValue(x => x.Runbook.ValidationResult)
                .Select(x => x.WithState(Model))
                .ToProperty(this, x => x.ValidationResult)
                .DisposeWith(_cleanUp);

            // A null result counts as valid. The initial value of true keeps IsValid true until
            // the first result arrives.
            _isValid = this.WhenAnyValue(x => x.ValidationResult)
                .Select(x => x == null || x.IsValid)
                .ToProperty(this, x => x.IsValid, initialValue: true)
                .DisposeWith(_cleanUp);
        }

        /// <summary>
        /// This clears only this element's flag. Unlike MarkChanged, it leaves the runbook's
        /// changed state alone.
        /// </summary>
        public virtual void AcceptChanges()
        {
            IsChanged = false;
        }

        public abstract IRunbookStudioScreen CreateTaskScreen();

        /// <summary>
        /// Without NoChangeTracking, setting IsChanged would raise Changed and pass the IsTracked
        /// filter. AcceptChanges would then end up marking the element changed again.
        /// </summary>
        [NoChangeTracking]
        public bool IsChanged
        {
            get { return _isChanged; }
            set { this.RaiseAndSetIfChanged(ref _isChanged, value); }
        }
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        [NoChangeTracking]
        public int SelectedGroupIndex
        {
            get { return _selectedGroupIndex; }
            set { this.RaiseAndSetIfChanged(ref _selectedGroupIndex, value); }
        }

        [NoChangeTracking]
        public ValidationResult ValidationResult
        {
            get { return _validationResult.Value; }
        }

        public virtual void ActivityNameChanged(string oldName, string newName)
        {
        }

        public string Description
        {
            get { return _description; }
            set { this.RaiseAndSetIfChanged(ref _description, value); }
        }

        /// <summary>
        /// The default does no work. Subclasses override it to reload their state, and a
        /// RunbookStudioException thrown here is reported by OnRefresh.
        /// </summary>
        public virtual async Task<Unit> DoRefresh()
        {
            return await Task.FromResult(Unit.Default);
        }

        public string Id
        {
            get { return Model.Id; }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { this.RaiseAndSetIfChanged(ref _isEnabled, value); }
        }
        
        public bool IsExceptionHandlingSupported
        {
            get { return Runbook.IsExceptionHandlingSupported; }
        }

        [NoChangeTracking]
        public bool IsLoaded
        {
            get { return _isLoaded; }
            set { this.RaiseAndSetIfChanged(ref _isLoaded, value); }
        }

        [NoChangeTracking]
        public bool IsValid
        {
            get { return _isValid.Value; }
        }

        public string Label
        {
            get { return _label; }
            set { this.RaiseAndSetIfChanged(ref _label, value); }
        }

        /// <summary>
        /// Even MarkChanged(false) still calls Runbook.MarkChanged(). Only this element's own flag
        /// follows the argument.
        /// </summary>
        public void MarkChanged(bool isChanged = true)
        {
            IsChanged = isChanged;
            Runbook.MarkChanged();
        }

        public RunbookElement Model { get; }

        public ReactiveCommand<Unit, Unit> Refresh { get; }

        public ReactiveCommand<Unit, Unit> Remove { get; }

        public IGraphicalRunbookViewModel Runbook { get; }
               
        public virtual void RunbookParameterNameChanged(string oldName, string newName)
        {
        }

        public Color? StrokeColor
        {
            get { return _strokeColor; }
            set { this.RaiseAndSetIfChanged(ref _strokeColor, value); }
        }

        /// <summary>
        /// CreateTaskScreen is called on every use, so each call hands the message service a new
        /// screen.
        /// </summary>
        public void ShowTaskScreen()
        {
            IRunbookStudioScreen screen = CreateTaskScreen();
            _messageService.ActivateTaskScreen(screen);
        }

        protected IDisposable ActivateBusyOverlay(string message)
        {
            return _messageService.ActivateBusyOverlay(message);
        }

        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                // Disposing _cleanUp ends the ValidationResult and IsValid property helpers
                // registered with it.
                _cleanUp.Dispose();
            }
        }

        protected void ShowError(Exception exception)
        {
            _messageService.ShowError(exception);
        }

        protected MessageBoxResult ShowYesOrNo(string message)
        {
            return _messageService.ShowYesOrNo(message);
        }

        /// <summary>
        /// GetProperty runs on the runtime type, so properties declared by subclasses are checked
        /// too. A name that matches no public property is treated as untracked.
        /// </summary>
        private bool IsTracked(string propertyName)
        {
            PropertyInfo propertyInfo = GetType().GetProperty(propertyName);

            if (propertyInfo == null)
            {
                return false;
            }

            return !propertyInfo.IsAttributeDefined<NoChangeTracking>(false);
        }

        /// <summary>
        /// The steps run in order: DoRefresh, then runbook validation, then IsLoaded, then the task
        /// screen. If DoRefresh throws a RunbookStudioException, the error is shown and the element
        /// is marked changed. In that case the screen is not opened and IsLoaded keeps its value.
        /// </summary>
        private async Task<Unit> OnRefresh()
        {
            try
            {
                await DoRefresh();

                Runbook.ForceValidation();
                IsLoaded = true;

                ShowTaskScreen();
            }
            catch (RunbookStudioException ex)
            {
                ShowError(ex);
                MarkChanged();
            }

            return Unit.Default;
        }

        /// <summary>
        /// This field has an initializer, so it already exists when the constructor body registers
        /// the property helpers with it.
        /// </summary>
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();

        protected abstract void OnRemove();       
    }
}
