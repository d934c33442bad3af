/*
 * Extension helpers that classify a licence and measure its expiry. The effective expiry date is
 * the base of the other date checks: evaluation licences use the earlier of their expiry and
 * evaluation-period dates, while other types use ExpiryDate alone. Days remaining are compared
 * with a per-type alert threshold, and the type maps to a display name.
 */
using Evmeto.Management.Common.Licensing.Model;
using static EnsureThat.Ensure;

namespace Evmeto.RunbookStudio.Services.Core
{
    public static class RunbookStudioLicenseExtensions
    {
        public const int NonEvalLicenseAlertThreshold = 30;
        public const int EvalLicenseAlertThreshold = 5;

        public static bool IsFreeVersion(this RunbookStudioLicense license)
        {
            Any.IsNotNull(license, nameof(license));
            // Only the ServerStandard type counts as free; a null licence throws instead of
            // returning false.
            return license.Type == RunbookStudioLicenseType.ServerStandard;
        }

        public static bool IsExpired(this RunbookStudioLicense license)
        {
            // A missing licence is treated as expired.
            if (license == null) { return true; }

            // If no date is available, the lifted comparison with null yields false, so the
            // licence is not expired.
            return license.GetLeastExpirationDate() < System.DateTime.Today;
        }

        public static System.DateTime? GetLeastExpirationDate(this RunbookStudioLicense license)
        {
            if (license == null) { return null; }

            if (license.Type == RunbookStudioLicenseType.Eval)
            {
                // Picks the earlier date: an expiry on the 20th and an evaluation end on the 10th
                // give the 10th.
                return license.ExpiryDate < license.EvaluationPeriodExpiryDate
                    ? license.ExpiryDate
                    : license.EvaluationPeriodExpiryDate;
            }

            return license.ExpiryDate;
        }

        public static bool IsNearingExpiry(this RunbookStudioLicense license)
        {
            if (license == null) { return false; }
            Any.IsNotNull(license, nameof(license));

            var expiryThreshold = license.Type == RunbookStudioLicenseType.Eval
                ? EvalLicenseAlertThreshold
                : NonEvalLicenseAlertThreshold;

            // For example, an evaluation licence with 5 days left alerts (5 <= 5) while one with 6
            // does not; past dates give negative days, which also alert.
            return license.GetDaysRemaining() <= expiryThreshold;
        }

        public static int GetDaysRemaining(this RunbookStudioLicense license)
        {
            if (license == null) { return 0; }

            var expiryDate = license.GetLeastExpirationDate();
            if (!expiryDate.HasValue) { return 0; }

            // Whole calendar days between today and the expiry date; yesterday gives -1, and the
            // cast drops any fractional part.
            return (int)(expiryDate.Value.Date - System.DateTime.Now.Date).TotalDays;
        }

        public static string GetLicenseTypeName(this RunbookStudioLicense license)
        {
            // A null licence or any type not listed below falls through to "Invalid".
            switch (license?.Type)
            {
                case RunbookStudioLicenseType.Eval:
                    return "Evaluation";
                case RunbookStudioLicenseType.Client:
                    return "Client";
                case RunbookStudioLicenseType.ServerStandard:
                    return "Server (Starter)";
                case RunbookStudioLicenseType.ServerEnterprise:
                    return "Server (Professional)";
                case RunbookStudioLicenseType.Site:
                    return "Site";
            }

            return "Invalid";
        }
    }
}
