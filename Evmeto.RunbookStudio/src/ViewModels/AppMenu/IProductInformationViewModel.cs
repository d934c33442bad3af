/*
 * Product information panel holding version and build strings and four commands; About and
 * LicenseInformation are plain ICommands, while the other two are ReactiveCommands.
 */
using System.Reactive;
using System.Windows.Input;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu
{
    public interface IProductInformationViewModel
    {
        ICommand About { get; }

        ReactiveCommand<Unit, Unit> SendFeedback { get; }
        ICommand LicenseInformation { get; }
        ReactiveCommand<Unit, Unit> CopyVersionToClipboard { get; }

        string Version { get; }

        string Build { get; }
    }
}
