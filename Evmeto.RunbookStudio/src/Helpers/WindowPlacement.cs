using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

using Evmeto.RunbookStudio.Common.Extensions;

using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Helpers
{
    /// <summary>
    /// Window placement helper class, for persisting the placement of the window when resized and moved around
    /// screen.
    /// </summary>
    public static class WindowPlacement
    {
        /// <summary>
        /// Sets the placement.
        /// </summary>
        /// <param name="windowHandle">The window handle.</param>
        /// <param name="placementText">The base 64-encoded JSON placement text.</param>
        public static void SetPlacement(IntPtr windowHandle, string placementText)
        {
            // Null or empty text means nothing was saved, so the window keeps its current
            // placement.
            if (string.IsNullOrEmpty(placementText))
            {
                return;
            }

            // Invalid Base64 or JSON content is caught and ignored; other failures still reach
            // the caller.
            try
            {
                string decodedString = placementText.FromBase64String();
                WINDOWPLACEMENT placement = JsonConvert.DeserializeObject<WINDOWPLACEMENT>(decodedString);

                // SetWindowPlacement requires length to match the native struct size, so it is
                // reset here rather than trusted from the stored JSON.
                placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
                // Stored flags are cleared so that old state bits from the saved snapshot are not
                // replayed.
                placement.flags = 0;
                // A window saved while minimized is restored as a normal window, so it never
                // reopens in the minimized state.
                placement.showCmd = (placement.showCmd == SafeNativeMethods.SW_SHOWMINIMIZED ? SafeNativeMethods.SW_SHOWNORMAL : placement.showCmd);
                SafeNativeMethods.SetWindowPlacement(windowHandle, ref placement);
            }
            catch (InvalidOperationException)
            {
                // invalid content; ignore error and move on, don't reset values
            }
            catch (FormatException)
            {
                // invalid content; ignore error and move on, don't reset values
            }
            catch (JsonException)
            {
                // invalid content; ignore error and move on, don't reset values
            }
        }

        /// <summary>
        /// Gets the placement.
        /// </summary>
        /// <param name="windowHandle">The window handle.</param>
        /// <returns>Base 64-encoded JSON string with placement details.</returns>
        public static string GetPlacement(IntPtr windowHandle)
        {
            WINDOWPLACEMENT placement;
            // The return value of GetWindowPlacement is not checked, so a failed call still
            // serializes whatever the struct holds.
            SafeNativeMethods.GetWindowPlacement(windowHandle, out placement);

            // The JSON is Base64-encoded so the result is one opaque string that SetPlacement can
            // decode again.
            string serialised = JsonConvert.SerializeObject(placement);
            return serialised.ToBase64String();
        }

        /// <summary>
        /// Sets the placement.
        /// </summary>
        /// <param name="window">The window.</param>
        /// <param name="placementText">The base 64-encoded placement value.</param>
        public static void SetPlacement(this Window window, string placementText)
        {
            // The handle is zero until the window's native window exists, so call this after the
            // source is initialized.
            IntPtr windowHandle = new WindowInteropHelper(window).Handle;
            SetPlacement(windowHandle, placementText);
        }

        /// <summary>
        /// Gets the window placement.
        /// </summary>
        /// <param name="window">The window.</param>
        /// <returns>Base 64 encoded JSON string containing placement details.</returns>
        public static string GetPlacement(this Window window)
        {
            return GetPlacement(new WindowInteropHelper(window).Handle);
        }
    }
}
