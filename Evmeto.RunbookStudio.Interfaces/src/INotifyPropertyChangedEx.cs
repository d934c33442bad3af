/*
 * Extends property-change notification with a switch to suspend notifications, a manual raise and
 * a Refresh operation.
 */
namespace Evmeto.RunbookStudio.Interfaces
{
    using System.ComponentModel;

    public interface INotifyPropertyChangedEx : INotifyPropertyChanged
    {
        bool IsNotifying { get; set; }
        void NotifyOfPropertyChange(string propertyName);
        void Refresh();
    }
}
