/*
 * One condition entry. Group refers to a group interface, Position and IsLast are settable, Model
 * holds the IGraphicalCondition and Remove is a parameterless command. It raises ReactiveUI
 * notifications, supports validation and is disposable.
 */
using ReactiveUI;
using System;

using System.Reactive;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Validators;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public interface IConditionViewModel : IReactiveObject, ISupportsValidation, IDisposable
    {
        IConditionGroupViewModel Group { get; }
        bool IsLast { get; set; }
        int Position { get; set; }
        IGraphicalCondition Model { get; }
        ReactiveCommand<Unit, Unit> Remove { get; }
    }
}
