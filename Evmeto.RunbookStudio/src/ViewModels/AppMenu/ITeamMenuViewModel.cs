/*
 * Disposable team menu with Authentication and Profiles commands; CurrentPanel is typed only as
 * object.
 */
using System;
using System.Reactive;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu
{
    public interface ITeamMenuViewModel : IDisposable
    {
        ReactiveCommand<Unit, Unit> Authentication { get; }
        ReactiveCommand<Unit, Unit> Profiles { get; }

        object CurrentPanel { get; }
    }
}
