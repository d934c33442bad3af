/*
 * Turns checks of a MessageBoxResult against OK, Yes or No into readable predicates; each is true
 * only for its exact result.
 */
using System.Windows;

namespace Evmeto.RunbookStudio.Extensions;

public static class MessageResultExtensions
{
    public static bool IsOk(this MessageBoxResult result)
    {
        return result == MessageBoxResult.OK;
    }

    public static bool IsYes(this MessageBoxResult result)
    {
        return result == MessageBoxResult.Yes;
    }

    public static bool IsNo(this MessageBoxResult result)
    {
        return result == MessageBoxResult.No;
    }
}
