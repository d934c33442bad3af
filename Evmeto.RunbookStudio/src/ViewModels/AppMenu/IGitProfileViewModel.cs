/*
 * Wraps one GitProfile with its profile name, user name and email, plus ReactiveUI Update and
 * Delete commands that take and return Unit; it is disposable.
 */
using System;
using System.Reactive;
using Evmeto.RunbookStudio.Models.Team;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu
{
    public interface IGitProfileViewModel : IDisposable
    {
        GitProfile Profile { get; }

        string ProfileName { get; }

        string Name { get; }

        string Email { get; }

        ReactiveCommand<Unit, Unit> Update { get; }

        ReactiveCommand<Unit, Unit> Delete { get; }
    }
}
