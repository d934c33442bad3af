/*
 * Read-only collection of profile view models with a settable selected item and an Add command;
 * disposable.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu
{
    public interface IGitProfilesViewModel : IDisposable
    {
        ReactiveCommand<Unit, Unit> Add { get; }

        ReadOnlyObservableCollection<IGitProfileViewModel> Profiles { get; }

        IGitProfileViewModel SelectedItem { get; set; }

    }
}
