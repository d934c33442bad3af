/*
 * Wraps one runbook output model for editing. The type name is copied from the model at
 * construction, and later edits are written back to the model and mark the runbook as changed. The
 * Delete command asks the user for confirmation first, while Remove deletes without asking.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public sealed class RunbookOutputTypeViewModel : ReactiveObject, IRunbookOutputTypeViewModel
    {
        private readonly IMessageService _messageService;
        private string _typeName;
        private bool _isSelected;

        public RunbookOutputTypeViewModel(IGraphicalRunbookViewModel runbook, RunbookOutput model, IMessageService messageService)
        {
            Runbook = Ensure.Any.IsNotNull(runbook, nameof(runbook));
            Model = Ensure.Any.IsNotNull(model, nameof(model));
            _messageService = Ensure.Any.IsNotNull(messageService, nameof(messageService));

            TypeName = model.TypeName; 

            Delete = ReactiveCommand.Create(OnDelete);

             // Skip(1) drops the value that WhenAnyValue emits as soon as it is subscribed, which
             // is the model's own type name. Without it, creating the view model would mark the
             // runbook as changed.
             this.WhenAnyValue(x => x.TypeName)
                 .ThrottleUserInput()
                 .Skip(1)
                 .Subscribe(x =>
                 {
                     model.TypeName = x;
                     runbook.MarkChanged(true);
                 });
        }

        public IGraphicalRunbookViewModel Runbook { get; }

        public string Id => Model.Id;

        public void Remove()
        {
            Runbook.Remove(Model);
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { this.RaiseAndSetIfChanged(ref _isSelected, value); }
        }

        public RunbookOutput Model { get; }

        public string TypeName
        {
            get { return _typeName; }
            set { this.RaiseAndSetIfChanged(ref _typeName, value); }
        }

        public ReactiveCommand<Unit, Unit> Delete { get; }

        private void OnDelete()
        {
            var message = $"Are you sure you want to delete the output type {Model}?";
            // The model is removed from the runbook only on a Yes answer, and any other result
            // leaves it in place.
            if (_messageService.ShowYesOrNo(message) == System.Windows.MessageBoxResult.Yes)
            {
                Runbook.Remove(Model);
            }
        }
    }
}
