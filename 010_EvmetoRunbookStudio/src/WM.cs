namespace Evmeto.RunbookStudio
{
    /// <summary>
    /// Window messages, as handed to a NativeMethods.MessageHandler hook.
    /// </summary>
    internal enum WM
    {
        NULL = 0x0000,
        DESTROY = 0x0002,
        ACTIVATE = 0x0006,
        CLOSE = 0x0010,
        ACTIVATEAPP = 0x001C,
        COPYDATA = 0x004A,
        USER = 0x0400,
        APP = 0x8000,
    }
}
