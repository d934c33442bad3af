/*
 * Extension methods that add items, separators and batches of items to either a XamContextMenu or
 * a XamMenuItem. Both receiver kinds expose an ItemCollection, so each public overload validates
 * its arguments with EnsureThat and forwards to one shared private helper. Single-item adds return
 * the new item so the caller can configure it further; batch and separator calls return the
 * container for chaining. A failed guard throws before anything is added.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using EnsureThat;
using Infragistics.Controls.Menus;
using Evmeto.RunbookStudio.Common.Extensions;

namespace Evmeto.RunbookStudio.Extensions
{
    public static class ContextMenuExtensions
    {
        /// <summary>
        /// Both header and command are required here; a null commandParameter is allowed and simply
        /// stored.
        /// </summary>
        public static XamMenuItem AddMenuItem(this XamContextMenu contextMenu, string header, ICommand command, object commandParameter = null)
        {
            Ensure.Any.IsNotNull(contextMenu, nameof(contextMenu));
            Ensure.String.IsNotNullOrEmpty(header, nameof(header));
            Ensure.Any.IsNotNull(command, nameof(command));

            return AddMenuItem(contextMenu.Items, header, command, commandParameter);
        }

        public static XamMenuItem AddMenuItem(this XamContextMenu contextMenu, string header)
        {
            Ensure.Any.IsNotNull(contextMenu, nameof(contextMenu));
            Ensure.String.IsNotNullOrEmpty(header, nameof(header));

            return AddMenuItem(contextMenu.Items, header);
        }

        public static XamMenuItem AddMenuItem(this XamMenuItem menuItem, string header, ICommand command, object commandParameter = null)
        {
            Ensure.Any.IsNotNull(menuItem, nameof(menuItem));
            Ensure.String.IsNotNullOrEmpty(header, nameof(header));
            Ensure.Any.IsNotNull(command, nameof(command));

            return AddMenuItem(menuItem.Items, header, command, commandParameter);
        }

        /// <summary>
        /// Returns the new child, so successive calls nest deeper rather than adding siblings.
        /// </summary>
        public static XamMenuItem AddMenuItem(this XamMenuItem menuItem, string header)
        {
            Ensure.Any.IsNotNull(menuItem, nameof(menuItem));
            Ensure.String.IsNotNullOrEmpty(header, nameof(header));

            return AddMenuItem(menuItem.Items, header);
        }

        /// <summary>
        /// Items are appended in enumeration order and the parent is returned, not the added items.
        /// </summary>
        public static XamMenuItem AddMenuItems(this XamMenuItem menuItem, IEnumerable<XamMenuItem> menuItems)
        {
            Ensure.Any.IsNotNull(menuItem, nameof(menuItem));
            Ensure.Any.IsNotNull(menuItems, nameof(menuItems));

            AddMenuItems(menuItem.Items, menuItems);
            return menuItem;
        }

        public static XamContextMenu AddMenuItems(this XamContextMenu contextMenu, IEnumerable<XamMenuItem> menuItems)
        {
            Ensure.Any.IsNotNull(contextMenu, nameof(contextMenu));
            Ensure.Any.IsNotNull(menuItems, nameof(menuItems));

            AddMenuItems(contextMenu.Items, menuItems);
            return contextMenu;
        }

        /// <summary>
        /// Unlike ContextMenuBuilder.AddSeparator, this always appends, so calling it on an empty
        /// menu or twice in a row produces a leading or doubled separator.
        /// </summary>
        public static XamContextMenu AddSeparator(this XamContextMenu contextMenu)
        {
            Ensure.Any.IsNotNull(contextMenu, nameof(contextMenu));

            AddSeparator(contextMenu.Items);
            return contextMenu;
        }

        public static XamMenuItem AddSeparator(this XamMenuItem menuItem)
        {
            Ensure.Any.IsNotNull(menuItem, nameof(menuItem));

            AddSeparator(menuItem.Items);
            return menuItem;
        }

        /// <summary>
        /// Returns void, so it ends a chain.
        /// </summary>
        public static void Clear(this XamContextMenu contextMenu)
        {
            Ensure.Any.IsNotNull(contextMenu, nameof(contextMenu));

            contextMenu.Items.Clear();
        }

        /// <summary>
        /// Repeats the guards because the helper is shared by both receiver kinds.
        /// </summary>
        private static XamMenuItem AddMenuItem(ItemCollection itemCollection, string header)
        {
            Ensure.Any.IsNotNull(itemCollection, nameof(itemCollection));
            Ensure.String.IsNotNullOrEmpty(header, nameof(header));

            var menuItem = new XamMenuItem
            {
                Header = header.EscapeUnderscores() // escape any underscores so they're not interpreted as keyboard shortcuts
            };

            itemCollection.Add(menuItem);

            return menuItem;
        }

        private static XamMenuItem AddMenuItem(ItemCollection itemCollection, string header, ICommand command, object commandParameter = null)
        {
            Ensure.Any.IsNotNull(itemCollection, nameof(itemCollection));
            Ensure.String.IsNotNullOrEmpty(header, nameof(header));
            Ensure.Any.IsNotNull(command, nameof(command));

            // Header is assigned as given, without EscapeUnderscores, so here an underscore acts
            // as an access-key marker, unlike in the header-only overload.
            var menuItem = new XamMenuItem
            {
                Header = header,
                Command = command,
                CommandParameter = commandParameter
            };

            itemCollection.Add(menuItem);

            return menuItem;
        }

        /// <summary>
        /// No guards here; callers have already checked both arguments.
        /// </summary>
        private static void AddMenuItems(ItemCollection itemCollection, IEnumerable<XamMenuItem> menuItems)
        {
            foreach (var menuItem in menuItems)
            {
                itemCollection.Add(menuItem);
            }
        }

        private static void AddSeparator(ItemCollection menuItems)
        {
            Ensure.Any.IsNotNull(menuItems, nameof(menuItems));

            menuItems.Add(new XamMenuSeparator());
        }
    }
}
