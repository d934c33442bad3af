namespace Evmeto.RunbookStudio
{
    /// <summary>
    /// Window messages, as handed to a NativeMethods.MessageHandler hook (the values are the Win32 message numbers).
    /// </summary>
    internal enum WM
    {
    }
}
