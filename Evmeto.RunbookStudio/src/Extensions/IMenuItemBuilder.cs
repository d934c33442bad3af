/*
 * Declares a builder for Infragistics menu items that can add items by object or by header text,
 * add separators and clear, and set a command and its parameter, an icon path, input gesture text,
 * a tooltip and the enabled state.
 */
using System.Windows;
using System.Windows.Input;

using Infragistics.Controls.Menus;

namespace Evmeto.RunbookStudio.Extensions
{
    public interface IMenuItemBuilder
    {
        // Returns MenuItemBuilder on all the following methods to able chaining
        IMenuItemBuilder AddMenuItem(XamMenuItem item);
        IMenuItemBuilder AddMenuItem(string header);

        IMenuItemBuilder AddSeparator();

        IMenuItemBuilder WithCommand(ICommand command);
        IMenuItemBuilder WithCommandParameter(object value);

        IMenuItemBuilder WithIcon(string path);

        IMenuItemBuilder WithInputGesture(string value);
        IMenuItemBuilder WithToolTip(string value);
        IMenuItemBuilder Clear();
        IMenuItemBuilder Enabled(bool value = true);
    }
}
