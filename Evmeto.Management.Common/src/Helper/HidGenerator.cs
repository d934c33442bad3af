using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace Evmeto.Management.Common.Helper
{
    /// <summary>
    /// Builds the hardware id of this device: the text block a user sends to request a client licence,
    /// and that a client licence is bound to.
    /// </summary>
    public static class HidGenerator
    {
        /// <summary>
        /// Hashes the machine name, processor count and the physical addresses of the network adapters
        /// into sixteen groups of four hexadecimal digits.
        /// </summary>
        public static string CreateHidTextBlock()
        {
            var source = string.Join(
                "|",
                new[] { Environment.MachineName.ToUpperInvariant(), Environment.ProcessorCount.ToString() }
                    .Concat(GetPhysicalAddresses()));

            using (var sha256 = SHA256.Create())
            {
                var hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(source));
                var hex = string.Concat(hash.Select(x => x.ToString("X2")));
                return string.Join("-", Enumerable.Range(0, hex.Length / 4).Select(i => hex.Substring(i * 4, 4)));
            }
        }

        private static string[] GetPhysicalAddresses()
        {
            try
            {
                return NetworkInterface.GetAllNetworkInterfaces()
                                       .Where(x => x.NetworkInterfaceType != NetworkInterfaceType.Loopback
                                                   && x.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                                       .Select(x => x.GetPhysicalAddress().ToString())
                                       .Where(x => x.Length > 0 && x.Any(c => c != '0'))
                                       .Distinct()
                                       .OrderBy(x => x, StringComparer.Ordinal)
                                       .ToArray();
            }
            catch (NetworkInformationException)
            {
                return new string[0];
            }
        }
    }
}
