using System;
using System.Diagnostics;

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
            var output = InvokeRunbookUtility("Get-SystemId").Trim();

            if (!Guid.TryParse(output, out var systemId))
            {
                throw new InvalidOperationException($"RunbookStudioUtil printed no system id: '{output}'.");
            }

            return systemId;
        }

        private static string InvokeRunbookUtility(string arguments)
        {
            using (var process = new Process
            {
                StartInfo = new ProcessStartInfo("RunbookStudioUtil.exe", arguments)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardOutput = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                }
            })
            {
                process.Start();
                // Standard output is read to the end before waiting, so a full pipe cannot block the utility.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();

                // The utility exits with -1 and prints the reason on failure.
                if (process.ExitCode == -1)
                {
                    throw new InvalidOperationException(output);
                }

                return output;
            }
        }
    }
}
