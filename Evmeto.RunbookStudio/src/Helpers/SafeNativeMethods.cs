/*
 * Declares user32 window functions and the constants passed to them, so callers can read and
 * change window styles, reposition or refresh frames, set icons and save or restore placement.
 * GetWindowLong and SetWindowLong take a GWL_ index, SetWindowPos takes SWP_ flags, SendMessage
 * takes a WM_ message, and WINDOWPLACEMENT carries state between GetWindowPlacement and
 * SetWindowPlacement.
 */
using System;
using System.Runtime.InteropServices;

namespace Evmeto.RunbookStudio.Helpers
{
    public static class SafeNativeMethods
    {
        public const int GWL_EXSTYLE = -20;
        public const int GWL_STYLE = -16;
        /// <summary>
        /// Written in decimal; 524288 is 0x80000, the system-menu bit read and written through the
        /// GWL_STYLE index.
        /// </summary>
        public const int WS_SYSMENU = 524288;
        public const int WS_EX_DLGMODALFRAME = 0x0001;
        /// <summary>
        /// SWP_ values are single bits combined with OR; NOMOVE, NOSIZE and NOZORDER leave
        /// position, size and stacking order unchanged, which suits applying a style change through
        /// FRAMECHANGED alone.
        /// </summary>
        public const int SWP_NOSIZE = 0x0001;
        public const int SWP_NOMOVE = 0x0002;
        public const int SWP_NOZORDER = 0x0004;
        public const int SWP_FRAMECHANGED = 0x0020;
        public const int SWP_NOACTIVATE = 0x0010;
        public const int SW_SHOWNORMAL = 1;
        public const int SW_SHOWMINIMIZED = 2;
        public const int WM_SETICON = 0x0080;

        /// <summary>
        /// Only this import sets SetLastError, so only its failure code can be read through
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowLong", SetLastError = true)]
        internal static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        internal static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);

        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        internal static extern bool SetWindowPos(IntPtr hwnd,
            IntPtr hwndInsertAfter,
            int x,
            int y,
            int width,
            int height,
            uint flags);

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        internal static extern IntPtr SendMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "SetWindowPlacement")]
        internal static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll", EntryPoint = "GetActiveWindow")]
        internal static extern IntPtr GetActiveWindow();

        [DllImport("user32.dll", EntryPoint = "GetWindowPlacement")]
        internal static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);
    }

    [Serializable]
    public struct WINDOWPLACEMENT
    {
        /// <summary>
        /// Must hold the size of the structure before it is passed to SetWindowPlacement.
        /// </summary>
        public int length;
        public int flags;
        /// <summary>
        /// Holds an SW_ show state, such as SW_SHOWNORMAL or SW_SHOWMINIMIZED.
        /// </summary>
        public int showCmd;
        public POINT minPosition;
        public POINT maxPosition;
        public RECT normalPosition;
    }
}
