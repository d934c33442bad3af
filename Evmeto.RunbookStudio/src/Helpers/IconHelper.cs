using System;
using System.Windows;
using System.Windows.Interop;

namespace Evmeto.RunbookStudio.Helpers
{
	public static class IconHelper
	{
		private const int GWL_EXSTYLE = -20;
		private const int WS_EX_DLGMODALFRAME = 0x0001;
		private const uint WM_SETICON = 0x0080;
		private const uint SWP_NOSIZE = 0x0001;
		private const uint SWP_NOMOVE = 0x0002;
		private const uint SWP_NOZORDER = 0x0004;
		private const uint SWP_NOACTIVATE = 0x0010;
		private const uint SWP_FRAMECHANGED = 0x0020;

		/// <summary>
		/// The window needs a native handle first. Returns false when the style call reports zero,
		/// and then the icons are left alone.
		/// </summary>
		public static bool RemoveIcon(this Window window)
		{
			// Get this window's handle
			var hwnd = new WindowInteropHelper(window).Handle;

			// Change the extended window style to not show a window icon
			var extendedStyle = SafeNativeMethods.GetWindowLong(hwnd, GWL_EXSTYLE);
			var result = SafeNativeMethods.SetWindowLong(hwnd, GWL_EXSTYLE, extendedStyle | WS_EX_DLGMODALFRAME);
			if (result == 0)
			{
				return false;
			}

			// Update the window's non-client area to reflect the changes
			SafeNativeMethods.SendMessage(hwnd, WM_SETICON, IntPtr.Zero, IntPtr.Zero);
			// WPARAM 0 clears the small icon and 1 clears the big one.
			SafeNativeMethods.SendMessage(hwnd, WM_SETICON, new IntPtr(1), IntPtr.Zero);
			// SWP_FRAMECHANGED redraws the frame without moving, resizing, reordering or
			// activating the window.
			SafeNativeMethods.SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_NOZORDER | SWP_NOACTIVATE | SWP_FRAMECHANGED);
			return true;
		}
	}
}
