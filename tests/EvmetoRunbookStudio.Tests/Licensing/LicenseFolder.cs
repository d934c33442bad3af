using System;
using System.Text;

namespace EvmetoRunbookStudio.Tests.Licensing
{
    /// <summary>
    /// A temporary licence folder, deleted on dispose. It only ever holds files that are no licence or
    /// that fail verification: no key to sign a licence exists here.
    /// </summary>
    internal sealed class LicenseFolder : TempFolder
    {
        public LicenseFolder()
            : base("lic-")
        {
        }

        /// <summary>
        /// Writes a well-formed licence file whose signature is random bytes, so it fails verification.
        /// </summary>
        public string WriteUnverifiable(string name, string licenseXml)
        {
            var signature = new byte[256];
            new Random(7).NextBytes(signature);
            return Write(
                name,
                "<SignedLicense><Data>" + Convert.ToBase64String(Encoding.UTF8.GetBytes(licenseXml)) +
                "</Data><Signature>" + Convert.ToBase64String(signature) + "</Signature></SignedLicense>");
        }
    }
}
