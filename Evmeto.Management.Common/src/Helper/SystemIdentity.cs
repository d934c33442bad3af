using System;
using System.Management;

namespace Evmeto.Management.Common.Helper
{
    /// <summary>
    /// Reads the system id of this device (the UUID of Win32_ComputerSystemProduct) that a server licence
    /// is bound to.
    /// </summary>
    internal static class SystemIdentity
    {
        /// <summary>
        /// Returns the system id, or null where WMI is not available.
        /// </summary>
        public static string GetSystemId()
        {
            try
            {
                return QuerySystemId();
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        private static string QuerySystemId()
        {
            using (var searcher = new ManagementObjectSearcher("SELECT UUID FROM Win32_ComputerSystemProduct"))
            {
                foreach (var item in searcher.Get())
                {
                    return Guid.TryParse(item["UUID"]?.ToString(), out var id) ? id.ToString("D") : null;
                }
            }

            return null;
        }
    }
}
