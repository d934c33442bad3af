/*
 * Builds per-user folder paths under the local application data folder, recomputed on each read,
 * with Licenses nested one level inside UserDataFolder.
 */
using System;
using System.IO;

namespace Evmeto.RunbookStudio.Helpers
{
    public static class ApplicationFolders
    {
        public static string UserDataFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Evmeto", "Runbook Studio");
        public static string Licenses => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Evmeto", "Runbook Studio", "Licenses");
    }
}
