/*
 * Adapts PowerShellCodeGenerator to ICodeGenerator for one activity. The constructor builds a
 * private generator from the discovery service and stores the activity, and both generate methods
 * forward that activity together with the caller's splatting flag.
 */
using System.Threading.Tasks;
using EnsureThat;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;

namespace Evmeto.RunbookStudio.Helpers
{
    /// <summary>
    /// The PowerShell of one activity, for the code viewer: PowerShellCodeGenerator bound to that
    /// activity.
    /// </summary>
    public sealed class PowerShellActivityCodeGenerator : ICodeGenerator
    {
        private readonly PowerShellCodeGenerator _generator;
        private readonly Activity _activity;

        public PowerShellActivityCodeGenerator(IDiscoveryService discoveryService, Activity activity)
        {
            _generator = new PowerShellCodeGenerator(discoveryService);
            // Only the activity is checked for null here; the discovery service is handed to the
            // generator as given.
            _activity = Ensure.Any.IsNotNull(activity, nameof(activity));
        }

        public Task<string> GenerateCodeAsync(bool splatting = false)
        {
            return _generator.GenerateCodeAsync(_activity, splatting);
        }

        public string GenerateCode(bool splatting = false)
        {
            return _generator.GenerateCode(_activity, splatting);
        }
    }
}
