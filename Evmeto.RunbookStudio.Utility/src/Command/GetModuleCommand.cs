/*
 * Prints, as JSON, one module found by Get-Module -ListAvailable for the required module= option,
 * giving its path, version, company and exported functions and cmdlets. A module that cannot be
 * found raises an exception, which Run turns into a printed message and exit code -1.
 */
using System;
using System.Linq;
using System.Management.Automation;
using ManyConsole;

namespace Evmeto.RunbookStudio.Utility.Command
{
    public class GetModuleCommand : ConsoleCommand
    {
        public GetModuleCommand()
        {
            this.SkipsCommandSummaryBeforeRunning();
            this.IsCommand("Get-Module", "");
            this.HasRequiredOption("module=", "PowerShell module name", x => ModuleName = x);
        }

        public string ModuleName { get; set; }

        public override int Run(string[] remainingArguments)
        {
            try
            {
                var module = GetModule();
                var result = PowerShellModuleSerializer.Serialize(module);
                Console.Out.Write(result);
                return 0;
            }
            catch (Exception e)
            {
                Console.Out.WriteLine(e.Message);
                return -1;
            }
        }

        private Models.PowerShellModule GetModule()
        {
            using (var ps = PowerShell.Create())
            {
                // -ListAvailable searches installed modules rather than only loaded ones. When
                // several versions are installed, the first one returned is used.
                var result = ps.AddCommand("Get-Module")
                    .AddParameter("ListAvailable")
                    .AddParameter("Name", ModuleName)
                    .Invoke<PSModuleInfo>()
                    .FirstOrDefault();

	            if (result == null) throw new InvalidOperationException("The module " + ModuleName + " could not be found.");
                return result.ToPowerShellModule();
            }
        }
    }
}
