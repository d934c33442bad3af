// Stand-in for Siaqodb (not served by any registry here): the process-wide settings.
namespace Sqo
{
    /// <summary>
    /// Settings that apply to every database opened afterwards. The stand-in keeps them as given:
    /// it checks no licence and writes its files unencrypted.
    /// </summary>
    public static class SiaqodbConfigurator
    {
        /// <summary>
        /// The licence key last set.
        /// </summary>
        public static string LicenseKey { get; private set; }

        /// <summary>
        /// Whether databases are to be encrypted.
        /// </summary>
        public static bool EncryptedDatabase { get; set; }

        /// <summary>
        /// Sets the licence key.
        /// </summary>
        public static void SetLicense(string licenseKey)
        {
            LicenseKey = licenseKey;
        }
    }
}
