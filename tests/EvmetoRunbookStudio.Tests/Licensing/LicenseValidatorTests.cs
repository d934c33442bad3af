/*
 * Checks how RunbookStudioLicenseValidator and ModuleLicenseValidator refuse licence folders that
 * hold files that are missing, malformed, or well formed but signed with random bytes. The
 * application validator throws FileNotFoundException when no licence file is found,
 * LicensingException with MalformedLicense for unreadable content, and InvalidSignature when
 * verification fails. The module validator treats a folder without module files, or a missing
 * folder, as granting nothing. A separate test checks that HidGenerator gives a stable hardware id
 * in a fixed format.
 */
using System;
using System.IO;
using System.Linq;
using Evmeto.Management.Common.Exception;
using Evmeto.Management.Common.Helper;
using Evmeto.Management.Common.Licensing.Validator;
using Xunit;

namespace EvmetoRunbookStudio.Tests.Licensing
{
    public class RunbookStudioLicenseValidatorTests
    {
        /// <summary>
        /// The licence body that WriteUnverifiable wraps with a random signature, so the tests that
        /// use it reach the signature check.
        /// </summary>
        private const string SiteLicense = "<License Product=\"RunbookStudio\" Type=\"Site\" ExpiryDate=\"2099-12-31\" />";

        [Fact]
        public void FolderWithoutLicenseFileIsRefusedAsFileNotFound()
        {
            using (var folder = new LicenseFolder())
            {
                // A readme.txt is not taken as a licence file, and a folder that does not exist is
                // refused with the same exception.
                folder.Write("readme.txt", "no licence here");

                Assert.Throws<FileNotFoundException>(() => new RunbookStudioLicenseValidator(folder.Path).Validate());
                Assert.Throws<FileNotFoundException>(() => new RunbookStudioLicenseValidator(Path.Combine(folder.Path, "missing")).Validate());
            }
        }

        /// <summary>
        /// The cases are text that is not XML, an unsigned License element, a SignedLicense whose
        /// Data is not Base64, and a SignedLicense with no Signature. Each is reported as
        /// MalformedLicense.
        /// </summary>
        [Theory]
        [InlineData("not xml at all")]
        [InlineData("<License Product=\"RunbookStudio\" Type=\"Site\" />")]
        [InlineData("<SignedLicense><Data>%%%</Data><Signature>AAAA</Signature></SignedLicense>")]
        [InlineData("<SignedLicense><Data>QUJD</Data></SignedLicense>")]
        public void MalformedFileIsRefused(string text)
        {
            using (var folder = new LicenseFolder())
            {
                folder.Write("app.kasl", text);

                var e = Assert.Throws<LicensingException>(() => new RunbookStudioLicenseValidator(folder.Path).Validate());
                Assert.Equal(LicensingException.MalformedLicense, e.ErrorCode);
            }
        }

        [Fact]
        public void FileThatFailsVerificationIsRefused()
        {
            using (var folder = new LicenseFolder())
            {
                folder.WriteUnverifiable("app.kasl", SiteLicense);

                var e = Assert.Throws<LicensingException>(() => new RunbookStudioLicenseValidator(folder.Path).Validate());
                Assert.Equal(LicensingException.InvalidSignature, e.ErrorCode);
            }
        }

        [Fact]
        public void EveryFileOfTheFolderIsRefused()
        {
            using (var folder = new LicenseFolder())
            {
                // The three files fail in different ways, one malformed and two with bad
                // signatures, and the reported code is InvalidSignature rather than
                // MalformedLicense.
                folder.Write("a.kasl", "garbage");
                folder.WriteUnverifiable("b.kasl", SiteLicense);
                // This licence carries the hardware id that HidGenerator returns here as Device,
                // so matching the device does not get past a failed signature.
                folder.WriteUnverifiable("c.kasl", "<License Product=\"RunbookStudio\" Type=\"Client\" Device=\"" + HidGenerator.CreateHidTextBlock() + "\" />");

                var e = Assert.Throws<LicensingException>(() => new RunbookStudioLicenseValidator(folder.Path).Validate());
                Assert.Equal(LicensingException.InvalidSignature, e.ErrorCode);
            }
        }
    }

    public class ModuleLicenseValidatorTests
    {
        /// <summary>
        /// An uppercase D-format Guid string, the form written into the module licence Id attribute
        /// and passed to Validate.
        /// </summary>
        private static readonly string ModuleId = Guid.NewGuid().ToString("D").ToUpperInvariant();

        [Fact]
        public void FolderWithoutModuleLicensesGrantsNothing()
        {
            using (var folder = new LicenseFolder())
            {
                // The module validator ignores an application .kasl file, so GetModules is empty
                // and Validate returns null instead of throwing.
                folder.Write("app.kasl", "an application licence is not read here");
                var validator = new ModuleLicenseValidator(folder.Path);

                Assert.Empty(validator.GetModules());
                Assert.Null(validator.Validate(ModuleId, Guid.NewGuid().ToString("D"), Guid.NewGuid().ToString("D")));
                Assert.Empty(new ModuleLicenseValidator(Path.Combine(folder.Path, "missing")).GetModules());
            }
        }

        [Fact]
        public void MalformedFileIsRefused()
        {
            using (var folder = new LicenseFolder())
            {
                // Truncated XML in a .kaml file is reported from GetModules as MalformedLicense.
                folder.Write("module.kaml", "<SignedLicense><Data>QUJD");

                var e = Assert.Throws<LicensingException>(() => new ModuleLicenseValidator(folder.Path).GetModules());
                Assert.Equal(LicensingException.MalformedLicense, e.ErrorCode);
            }
        }

        [Fact]
        public void FileThatFailsVerificationIsRefused()
        {
            using (var folder = new LicenseFolder())
            {
                var subscription = Guid.NewGuid().ToString("D");
                // The module licence lists the same subscription that Validate is asked about, so
                // the refusal comes from the signature.
                folder.WriteUnverifiable(
                    "module.kaml",
                    $"<License Product=\"IntegrationModule\" Id=\"{ModuleId}\" Name=\"M\" Type=\"Subscription\">" +
                    $"<Subscriptions><Subscription Id=\"{subscription}\" /></Subscriptions></License>");
                // Building the validator does not throw; the signature error surfaces when
                // Validate is called.
                var validator = new ModuleLicenseValidator(folder.Path);

                var e = Assert.Throws<LicensingException>(() => validator.Validate(ModuleId, subscription, Guid.NewGuid().ToString("D")));
                Assert.Equal(LicensingException.InvalidSignature, e.ErrorCode);
            }
        }
    }

    public class HidGeneratorTests
    {
        [Fact]
        public void HardwareIdIsStableSixteenGroupsOfFourHexDigits()
        {
            // Two calls must return the same text, which splits on '-' into 16 groups of four
            // uppercase hex digits.
            var hid = HidGenerator.CreateHidTextBlock();

            Assert.Equal(hid, HidGenerator.CreateHidTextBlock());
            var groups = hid.Split('-');
            Assert.Equal(16, groups.Length);
            Assert.All(groups, x => Assert.Matches("^[0-9A-F]{4}$", x));
        }
    }
}
