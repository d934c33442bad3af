/*
 * Declares two sequential-layout integer structs, a rectangle by its four edges and a point, whose
 * field order matches the Win32 RECT and POINT layouts for interop calls.
 */
using System;
using System.Runtime.InteropServices;

namespace Evmeto.RunbookStudio.Helpers
{
    [StructLayout(LayoutKind.Sequential)]
    [Serializable]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        /// <summary>
        /// Right and Bottom are edge coordinates, not width and height; values are stored
        /// unchecked.
        /// </summary>
        public RECT(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    [Serializable]
    public struct POINT
    {
        public int X;
        public int Y;

        public POINT(int x, int y)
        {
            X = x;
            Y = y;
        }
    }
}
