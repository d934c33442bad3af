/*
 * Carries license state as independently settable properties; nothing here derives IsExpired,
 * DaysRemaining or IsValid from ExpirationDate, so whoever fills it must keep them consistent.
 */
using System;

namespace Evmeto.RunbookStudio.Services.Core
{
    public sealed class AppLicenseStatus
    {
        public string LicenseType { get; set; }
        
        public DateTime ExpirationDate { get; set; }
        
        public bool IsExpired { get; set; }
        
        public int DaysRemaining { get; set; }
        
        public bool IsNearingExpiration { get; set; }
        
        public bool IsStarterVersion { get; set; }

        public override string ToString()
        {
            // The D format prints the current culture's long date pattern.
            return $"Your {LicenseType} license expires on {ExpirationDate:D}";
        }
        public bool IsValid { get; set; }
    }
}
