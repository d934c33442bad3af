using System;

namespace Evmeto.Management.Common.Exception
{
    /// <summary>
    /// Raised when a licence file cannot be read, fails verification or does not grant what is asked for.
    /// </summary>
    [Serializable]
    public class LicensingException : System.Exception
    {
        /// <summary>The error code of a licence whose expiry date has passed.</summary>
        public const string LicenseExpired = "LicenseExpired";

        /// <summary>The error code of a file that is not a licence.</summary>
        public const string MalformedLicense = "MalformedLicense";

        /// <summary>The error code of a licence whose signature does not verify.</summary>
        public const string InvalidSignature = "InvalidSignature";

        /// <summary>The error code of a licence for another product or another device.</summary>
        public const string LicenseNotApplicable = "LicenseNotApplicable";

        /// <summary>
        /// Initializes a new instance of the <see cref="LicensingException"/> class.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The exception that caused this one.</param>
        public LicensingException(string errorCode, string message, System.Exception innerException = null)
            : base(message, innerException)
        {
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Gets the error code, one of the constants of this class.
        /// </summary>
        public string ErrorCode { get; }
    }
}
