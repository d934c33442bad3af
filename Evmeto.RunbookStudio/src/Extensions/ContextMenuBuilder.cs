/*
 * Fluent wrapper around an Infragistics XamContextMenu. The outer builder adds top-level items and
 * separators. Each added or looked-up item is wrapped in a private MenuItemBuilder, which sets
 * that item's properties or adds children and returns a builder so calls chain. Builders hold only
 * a reference to the underlying menu or item, so separate wrappers of the same item all edit the
 * same control.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Infragistics.Controls.Menus;
using Evmeto.RunbookStudio.Common.Extensions;

namespace Evmeto.RunbookStudio.Extensions
{
    /// <summary>Creates a <see cref="XamContextMenu"/> with chained method calls.</summary>
    public sealed class ContextMenuBuilder
    {
        public XamContextMenu ContextMenu { get; }

        /// <summary>
        /// When a menu is supplied, every edit made through the builder changes that existing menu;
        /// otherwise a new one is created.
        /// </summary>
        public ContextMenuBuilder(XamContextMenu contenxtMenu = null)
        {
            ContextMenu = contenxtMenu ?? new XamContextMenu();
        }

        public ContextMenuBuilder Clear()
        {
            ContextMenu.Items.Clear();

            return this;
        }

        /// <summary>
        /// Same as GetMenuItem, so a header with no match yields null, and chaining on it throws.
        /// </summary>
        public IMenuItemBuilder this[string name] => GetMenuItem(name);

        public IMenuItemBuilder AddMenuitem(XamMenuItem item)
        {
            ContextMenu.Items.Add(item);
            return new MenuItemBuilder(item);
        }

        public IMenuItemBuilder AddMenuItem(string header)
        {
            // Underscores are escaped before storing, so GetMenuItem must be given the escaped
            // header to find this item again.
            var item = new XamMenuItem { Header = header.EscapeUnderscores() };
            return AddMenuitem(item);
        }

        public IMenuItemBuilder AddMenuItem(string header, ICommand command)
        {
            var item = new XamMenuItem { Header = header.EscapeUnderscores() };
            return AddMenuitem(item).WithCommand(command);
        }

        public ContextMenuBuilder AddSeparator()
        {
            // Skipped on an empty menu or right after another separator, so repeated calls leave
            // at most one separator in a row. A trailing separator is not removed.
            var cnt = ContextMenu.Items.Count;

            if (cnt == 0 //  Don't add separator on first item
                || ContextMenu.Items[cnt - 1] is XamMenuSeparator)
                return this;

            ContextMenu.Items.Add(new XamMenuSeparator());

            return this;
        }

        public IMenuItemBuilder GetMenuItem(string header)
        {
            foreach (var item in ContextMenu.Items)
            {
                // Compares the stored Header object with the given string via Equals and wraps the
                // first match found in top-level items only; nested children are not searched.
                if (item is XamMenuItem menuItem && menuItem.Header.Equals(header))
                    return new MenuItemBuilder(menuItem);
            }
            return null;
        }

        /// <summary>
        /// Each method returns either this builder or a new builder for a newly added child,
        /// letting callers descend one level per AddMenuItem call.
        /// </summary>
        private class MenuItemBuilder : IMenuItemBuilder
        {
            private readonly XamMenuItem _menuItem;

            public MenuItemBuilder(XamMenuItem menuItem)
            {
                _menuItem = menuItem;
            }

            public IMenuItemBuilder AddMenuItem(XamMenuItem item)
            {
                _menuItem.Items.Add(item);
                return new MenuItemBuilder(item);
            }

            public IMenuItemBuilder AddMenuItem(string header)
            {
                // Falls back to an empty header if EscapeUnderscores returns null.
                var item = new XamMenuItem { Header = header.EscapeUnderscores() ?? "" };
                return AddMenuItem(item);
            }

            public IMenuItemBuilder AddSeparator()
            {
                var cnt = _menuItem.Items.Count;

                if (cnt == 0 // Don't add separator on first item
                    || _menuItem.Items[cnt - 1] is XamMenuSeparator)
                    return this;

                _menuItem.Items.Add(new XamMenuSeparator());

                return this;
            }

            public IMenuItemBuilder Clear()
            {
                _menuItem.Items.Clear();
                return this;
            }

            public IMenuItemBuilder Enabled(bool value = true)
            {
                _menuItem.IsEnabled = value;
                return this;
            }

            public IMenuItemBuilder WithCommand(ICommand command)
            {
                _menuItem.Command = command;
                return this;
            }

            public IMenuItemBuilder WithCommandParameter(object value)
            {
                _menuItem.CommandParameter = value;
                return this;
            }

            public IMenuItemBuilder WithIcon(string path)
            {
                Uri imgUri = new Uri(@"pack://application:,,,/RunbookStudio;component" + path.EnsureStartsWith(@"/"), UriKind.RelativeOrAbsolute);

                _menuItem.Icon = new Image { Source = new BitmapImage(imgUri) };
                return this;
            }

            public IMenuItemBuilder WithInputGesture(string value)
            {
                _menuItem.InputGestureText = value;
                return this;
            }

            public IMenuItemBuilder WithToolTip(string value)
            {
                _menuItem.ToolTip = value;
                return this;
            }
        }
    }
}
