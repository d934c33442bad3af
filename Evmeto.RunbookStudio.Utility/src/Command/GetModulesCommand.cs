/*
 * Prints, as a JSON array, three groups of modules: a hard-coded entry for
 * Orchestrator.AssetManagement.Cmdlets, one entry per installed module name, and an entry for
 * Microsoft.PowerShell.Core built from the session's core cmdlets. Run creates the shared
 * _powerShell instance, ListModules gathers the three groups in that order, and the finally block
 * disposes the instance whether or not listing succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models;
using ManyConsole;

namespace Evmeto.RunbookStudio.Utility.Command
{
	/// <summary>
	///     Returns an array of <see cref="PowerShellModule" />s.
	/// </summary>
	public class GetModulesCommand : ConsoleCommand
	{
		/// <summary>
		/// Assigned only in Run and used by both listing helpers, which must finish before Run's
		/// finally block disposes it.
		/// </summary>
		private PowerShell _powerShell;

		public GetModulesCommand()
		{
			this.SkipsCommandSummaryBeforeRunning();
			this.IsCommand("Get-Modules", "List available PowerShell modules.");
		}

		public override int Run(string[] remainingArguments)
		{
			try
			{
				_powerShell = PowerShell.Create();
				var modules = ListModules();
				var result = PowerShellModuleSerializer.Serialize(modules);
				Console.Out.Write(result);
				return 0;
			}
			catch (Exception e)
			{
				Console.Out.WriteLine(e.Message);
				return -1;
			}
			finally
			{
				_powerShell?.Dispose();
			}
		}

		private IEnumerable<PowerShellModule> ListModules()
		{
			var modules = new List<PowerShellModule>
			{
				new PowerShellModule("Orchestrator.AssetManagement.Cmdlets")
				{
					CompanyName = "Microsoft Corporation",
					Commands = new List<string>
					{
						"Get-AutomationCertificate",
						"Get-AutomationPSCredential",
						"Get-AutomationConnection",
						"Get-AutomationVariable",
						"Set-AutomationVariable",
						"Start-AutomationRunbook",
						"Wait-AutomationJob"
					}
				}
			};

			// Both helpers are lazy iterators. AddRange enumerates them right here, so their
			// PowerShell calls run while _powerShell is still alive.
			var availableModules = ListAvailableModules();
			modules.AddRange(availableModules);

			var coreModules = ListPsSnapins();
			modules.AddRange(coreModules);

			return modules;
		}

		private IEnumerable<PowerShellModule> ListAvailableModules()
		{
			var modules = _powerShell.AddCommand("Get-Module")
				.AddParameter("ListAvailable")
				.Invoke<PSModuleInfo>();

			// Grouping by name turns several installed versions of a module into one entry. For
			// example, versions 1.0 and 2.1 yield only the item that MaxItem picks by Version.
			foreach (var versions in modules.GroupBy(x => x.Name))
			{
				var latest = versions.MaxItem(x => x.Version);
				yield return latest.ToPowerShellModule();
			}
		}

		private IEnumerable<PowerShellModule> ListPsSnapins()
		{
			var module = new PowerShellModule("Microsoft.PowerShell.Core")
			{
				Version = _powerShell.Runspace.Version.ToString(),
				CompanyName = "Microsoft Corporation"
			};

			// Lists only the cmdlet entries of the initial session state whose snap-in name is
			// exactly Microsoft.PowerShell.Core, compared ordinally and so case-sensitively.
			var commands = _powerShell.Runspace.InitialSessionState.Commands.OfType<SessionStateCmdletEntry>()
				.Where(x => x.PSSnapIn.Name.Equals("Microsoft.PowerShell.Core", StringComparison.Ordinal))
				.Select(x => x.Name);
			module.Commands.AddRange(commands);

			yield return module;
		}
	}
}
