using System;

namespace Evmeto.RunbookStudio.Services.Core
{
    /// <summary>
    /// Runs the verbs of RunbookStudioUtil.exe that have no service of their own.
    /// </summary>
    internal static class UtilityCommands
    {
        /// <summary>
        /// Runs "RunbookStudioUtil.exe Get-SystemId" and returns the system id it prints.
        /// </summary>
        /// <exception cref="InvalidOperationException">The utility failed or printed no system id.</exception>
        public static Guid GetSystemId()
        {
            var output = ModulesService.InvokeRunbookUtility("Get-SystemId").Trim();

            if (!Guid.TryParse(output, out var systemId))
            {
                throw new InvalidOperationException($"RunbookStudioUtil printed no system id: '{output}'.");
            }

            return systemId;
        }
    }
}
