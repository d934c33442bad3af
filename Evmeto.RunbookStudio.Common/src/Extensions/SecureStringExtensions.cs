using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Evmeto.RunbookStudio.Common.Extensions
{
    /// <summary>
    /// Moves passwords and tokens between plain strings and SecureString. Null stays null both
    /// ways.
    /// </summary>
    public static class SecureStringExtensions
    {
        /// <summary>
        /// The result is left writable, so password boxes can keep editing it.
        /// </summary>
        public static SecureString ConvertToSecureString(this string value)
        {
            if (value == null)
            {
                return null;
            }

            var secure = new SecureString();
            foreach (char c in value)
            {
                secure.AppendChar(c);
            }

            return secure;
        }

        /// <summary>
        /// Copies the secret into a plain string; the unmanaged copy used on the way is zeroed and
        /// freed.
        /// </summary>
        public static string ConvertToUnsecureString(this SecureString value)
        {
            if (value == null)
            {
                return null;
            }

            IntPtr pointer = IntPtr.Zero;
            try
            {
                pointer = Marshal.SecureStringToGlobalAllocUnicode(value);
                return Marshal.PtrToStringUni(pointer);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }
    }
}
