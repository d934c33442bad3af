/*
 * Shared routed command instances for document actions, which UI command bindings can attach
 * handlers to.
 */
using System.Windows.Input;

namespace Evmeto.RunbookStudio
{
    public static class DocumentCommands
    {
        public static readonly RoutedCommand CloseAll = new RoutedCommand();
        public static readonly RoutedCommand CopyFilePath = new RoutedCommand();
        public static readonly RoutedCommand OpenContainingFolder = new RoutedCommand();
        public static readonly RoutedCommand Save = new RoutedCommand();
    }
}
