/*
 * Single command whose input is a nullable WPF Point, so it can be executed with a position or
 * with null.
 */
using System.Reactive;
using System.Windows;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public interface IRunbookActivityFactory
    {
        ReactiveCommand<Point?, Unit> AddToRunbook { get; }
    }
}
