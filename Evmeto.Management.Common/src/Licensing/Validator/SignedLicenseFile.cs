using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Evmeto.Management.Common.Exception;

namespace Evmeto.Management.Common.Licensing.Validator
{
    /// <summary>
    /// Reads a licence file and verifies its signature. A licence file is an XML document
    /// &lt;SignedLicense&gt;&lt;Data&gt;base64&lt;/Data&gt;&lt;Signature&gt;base64&lt;/Signature&gt;&lt;/SignedLicense&gt;: Data holds the UTF-8
    /// XML of the licence, Signature its RSA PKCS#1 v1.5 SHA-256 signature made by the licensing service.
    /// Only the public key is held here, so a file verifies only if that service signed it.
    /// </summary>
    internal sealed class SignedLicenseFile
    {
        private const string PublicKeyModulus =
            "s6LVWjvxlS/d5cqi7APx/qGYiWvt/dQCzBLzKdTOLtHWjuS1AIIu6ODemXPFFxHQs+BECMrwQrDA2V94kInQwQmbB4bbHtussyNlHnJUxpYQCEbz7IuSawu3mDts6MzeEDXqTkjHaN/4oSADwgq3ColLUwP0cRejyu6lDPfQJibL+9t3VIveZBgNJX3BqKruQ20aVuZ4b3VQ7KFS25eN5+sAaPyHzZSx2hc3WFgMa+cPBlZCZZUcSzRVAzt67qmKBAPQeKcm72WuRrBcyoDdEtwM4phS1UCnKy+7y4GHGCls+6BKib4SQDwC9Y8b33y7DOx8xa3be+Om1fjxXAvlJw==";

        private const string PublicKeyExponent = "AQAB";

        private SignedLicenseFile(string path, XElement license, string licenseKey)
        {
            Path = path;
            License = license;
            LicenseKey = licenseKey;
        }

        /// <summary>
        /// Gets the path of the file.
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// Gets the verified licence element.
        /// </summary>
        public XElement License { get; }

        /// <summary>
        /// Gets the signed licence text: the data and the signature, each in base64, joined by a dot.
        /// </summary>
        public string LicenseKey { get; }

        /// <summary>
        /// Reads and verifies a licence file.
        /// </summary>
        /// <exception cref="LicensingException">The file is not a licence file or its signature does not verify.</exception>
        public static SignedLicenseFile Read(string path)
        {
            string data;
            string signature;
            try
            {
                var root = XDocument.Load(path).Root;
                if (root?.Name.LocalName != "SignedLicense")
                {
                    throw Malformed(path, null);
                }

                data = root.Element("Data")?.Value.Trim();
                signature = root.Element("Signature")?.Value.Trim();
            }
            catch (XmlException e)
            {
                throw Malformed(path, e);
            }

            if (string.IsNullOrEmpty(data) || string.IsNullOrEmpty(signature))
            {
                throw Malformed(path, null);
            }

            byte[] dataBytes;
            byte[] signatureBytes;
            try
            {
                dataBytes = Convert.FromBase64String(data);
                signatureBytes = Convert.FromBase64String(signature);
            }
            catch (FormatException e)
            {
                throw Malformed(path, e);
            }

            if (!Verify(dataBytes, signatureBytes))
            {
                throw new LicensingException(
                    LicensingException.InvalidSignature,
                    $"The signature of the license file '{System.IO.Path.GetFileName(path)}' is not valid.");
            }

            try
            {
                var license = XElement.Parse(Encoding.UTF8.GetString(dataBytes));
                return new SignedLicenseFile(path, license, data + "." + signature);
            }
            catch (XmlException e)
            {
                throw Malformed(path, e);
            }
        }

        private static bool Verify(byte[] data, byte[] signature)
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportParameters(new RSAParameters
                {
                    Modulus = Convert.FromBase64String(PublicKeyModulus),
                    Exponent = Convert.FromBase64String(PublicKeyExponent)
                });

                using (var sha256 = SHA256.Create())
                {
                    return rsa.VerifyData(data, sha256, signature);
                }
            }
        }

        private static LicensingException Malformed(string path, System.Exception inner) =>
            new LicensingException(
                LicensingException.MalformedLicense,
                $"The file '{System.IO.Path.GetFileName(path)}' is not a valid license file.",
                inner);
    }
}
