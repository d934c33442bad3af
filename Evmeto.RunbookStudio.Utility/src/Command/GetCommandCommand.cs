/*
 * Prints, as JSON, the description of one PowerShell command chosen by the module= and name=
 * options. Run asks GetCommand for a PowerShellCommand. When the module is empty or is
 * Orchestrator.AssetManagement.Cmdlets, the answer comes from hard-coded descriptions through
 * GetAssetManagementCommand. Any other module is queried with Get-Command in a new PowerShell
 * instance, and the result is converted. Before serializing, AssignDefaultParameterSet makes sure
 * a parameter set is flagged as the default. The exit code is 0 when JSON was written, and -1 when
 * the command is unknown or a step throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using Evmeto.RunbookStudio.Common;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models;
using ManyConsole;

namespace Evmeto.RunbookStudio.Utility.Command
{
	public class GetCommandCommand : ConsoleCommand
	{
		public GetCommandCommand()
		{
			// Without this, ManyConsole prints a summary of the parsed options before Run, and
			// that summary would come before the JSON on standard output.
			this.SkipsCommandSummaryBeforeRunning();
			this.IsCommand("Get-Command", "");
			// Both options are required, so ManyConsole rejects a call that lacks either one
			// before Run is reached. The trailing = tells the option parser that the option takes
			// a value, as in -module=MyModule -name=Get-Thing.
			this.HasRequiredOption("module=", "PowerShell module name", x => ModuleName = x);
			this.HasRequiredOption("name=", "Command name", x => CommandName = x);
		}

		public string CommandName { get; set; }
		public string ModuleName { get; set; }

		/// <summary>
		/// Each builder returns a newly built description of one
		/// Orchestrator.AssetManagement.Cmdlets command, so a caller can change the result without
		/// affecting later calls.
		/// </summary>
		public static PowerShellCommand GetGetAutomationCertificateCommand()
		{
			return new PowerShellCommand
			{
				Name = "Get-AutomationCertificate",
				ModuleName = "Orchestrator.AssetManagement.Cmdlets",
				OutputTypes = new List<string> {"System.Security.Cryptography.X509Certificates.X509Certificate2"},
				ParameterSets = new List<ParameterSet>
				{
					new ParameterSet("Name")
					{
						IsDefault = true,
						Syntax = "[-Name] <string> [<CommonParameters>]",
						Parameters = new List<Parameter>
						{
							new Parameter("Name")
							{
								IsRequired = true,
								TypeName = typeof(string).FullName
							}
						}
					}
				}
			};
		}

		public static PowerShellCommand GetGetAutomationConnectionCommand()
		{
			return new PowerShellCommand
			{
				Name = "Get-AutomationConnection",
				ModuleName = "Orchestrator.AssetManagement.Cmdlets",
				OutputTypes = new List<string> {"System.Collections.Hashtable"},
				ParameterSets = new List<ParameterSet>
				{
					new ParameterSet("Name")
					{
						IsDefault = true,
						Syntax = "[-Name] <string> [-DoNotDecrypt] [<CommonParameters>]",
						Parameters = new List<Parameter>
						{
							new Parameter("Name")
							{
								IsRequired = true,
								TypeName = typeof(string).FullName
							}
						}
					}
				}
			};
		}

		public static PowerShellCommand GetGetAutomationCredentialCommand()
		{
			return new PowerShellCommand
			{
				Name = "Get-AutomationPSCredential",
				ModuleName = "Orchestrator.AssetManagement.Cmdlets",
				OutputTypes = new List<string> {"System.Management.Automation.PSCredential"},
				ParameterSets = new List<ParameterSet>
				{
					new ParameterSet("Name")
					{
						IsDefault = true,
						Syntax = "[-Name] <string> [-DoNotDecrypt] [<CommonParameters>]",
						Parameters = new List<Parameter>
						{
							new Parameter("Name")
							{
								IsRequired = true,
								TypeName = typeof(string).FullName
							}
						}
					}
				}
			};
		}

		public static PowerShellCommand GetGetAutomationVariableCommand()
		{
			return new PowerShellCommand
			{
				Name = "Get-AutomationVariable",
				ModuleName = "Orchestrator.AssetManagement.Cmdlets",
				OutputTypes = new List<string> {"System.Management.Automation.PSObject"},
				ParameterSets = new List<ParameterSet>
				{
					new ParameterSet("Name")
					{
						IsDefault = true,
						Syntax = "[-Name] <string> [<CommonParameters>]",
						Parameters = new List<Parameter>
						{
							new Parameter("Name")
							{
								IsRequired = true,
								TypeName = typeof(string).FullName
							}
						}
					}
				}
			};
		}

		/// <summary>
		/// The single set is named __AllParameterSets, the name PowerShell uses for parameters that
		/// belong to every set, and all four parameters are listed under it.
		/// </summary>
		public static PowerShellCommand GetStartAutomationRunbook()
		{
			return new PowerShellCommand
			{
				Name = "Start-AutomationRunbook",
				ModuleName = "Orchestrator.AssetManagement.Cmdlets",
				OutputTypes = new List<string> {"System.Guid"},
				ParameterSets = new List<ParameterSet>
				{
					new ParameterSet("__AllParameterSets")
					{
						IsDefault = true,
						Syntax = "[-Name] <string> [-Parameters <IDictionary>] [-RunOn <string>] [-JobId <guid>] [<CommonParameters>]",
						Parameters = new List<Parameter>
						{
							new Parameter("JobId")
							{
								IsRequired = false,
								TypeName = typeof(Guid).FullName
							},
							new Parameter("Name")
							{
								IsRequired = true,
								TypeName = typeof(string).FullName
							},
							new Parameter("Parameters")
							{
								IsRequired = false,
								TypeName = typeof(System.Collections.IDictionary).FullName
							},
							new Parameter("RunOn")
							{
								IsRequired = false,
								TypeName = typeof(string).FullName
							}
						}
					}
				}
			};
		}

		/// <summary>
		/// The Description texts below reach the JSON as Parameter.Description, the same field that
		/// ConversionMethods fills from a parameter's HelpMessage for commands found by
		/// Get-Command.
		/// </summary>
		public static PowerShellCommand GetWaitAutomationJob()
		{
			return new PowerShellCommand
			{
				Name = "Wait-AutomationJob",
				ModuleName = "Orchestrator.AssetManagement.Cmdlets",
				OutputTypes = new List<string> {"System.Guid"},
				ParameterSets = new List<ParameterSet>
				{
					new ParameterSet("__AllParameterSets")
					{
						IsDefault = true,
						Syntax = "-Id <guid[]> [-TimeoutInMinutes <int>] [-DelayInSeconds <int>] [-OutputJobsTransitionedToRunning]  [<CommonParameters>]",
						Parameters = new List<Parameter>
						{
							new Parameter("DelayInSeconds")
							{
								IsRequired = false,
								Description = "Specifies the time in seconds between retries to retrieve the job status list. The minimum time between retries is 30 seconds, and the maximum is 300 seconds.",
								TypeName = typeof(int).FullName
							},
							new Parameter("Id")
							{
								IsRequired = true,
								Description = "Specifies the list of job IDs that can be passed to this cmdlet. The maximum number of job IDs is 1000.",
								TypeName = typeof(Guid[]).FullName
							},
							new Parameter("OutputJobsTransitionedToRunning")
							{
								IsRequired = false,
								Description = "Specifies if the cmdlet outputs Running jobs.",
								TypeName = typeof(SwitchParameter).FullName
							},
							new Parameter("TimeoutInMinutes")
							{
								IsRequired = false,
								Description = "Specifies the maximum time in minutes that this cmdlet can run. The default timeout is 5 minutes. The maximum allowed is 60 minutes.",
								TypeName = typeof(int).FullName
							}
						}
					}
				}
			};
		}

		/// <summary>
		/// Flags the first set as the default when none is flagged. A command that already has a
		/// default, or has no sets, is left unchanged. For example, sets [A, B] that are both
		/// non-default come out with A as the default.
		/// </summary>
		private static void AssignDefaultParameterSet(PowerShellCommand command)
		{
			var hasDefaultParameterSet = command.ParameterSets.Any(x => x.IsDefault);
			if (hasDefaultParameterSet) return;

			var firstSet = command.ParameterSets?.FirstOrDefault();
			if (firstSet != null)
				firstSet.IsDefault = true;
		}

		/// <summary>
		/// Unlike the other builders, this one is private, so it can be reached only through
		/// GetAssetManagementCommand.
		/// </summary>
		private static PowerShellCommand GetSetAutomationVariable()
		{
			return new PowerShellCommand
			{
				Name = "Set-AutomationVariable",
				ModuleName = "Orchestrator.AssetManagement.Cmdlets",
				OutputTypes = new List<string> {"System.Object"},
				ParameterSets = new List<ParameterSet>
				{
					new ParameterSet("Name")
					{
						IsDefault = true,
						Syntax = "[-Name] <string> -Value <Object>  [<CommonParameters>]",
						Parameters = new List<Parameter>
						{
							new Parameter("Name")
							{
								IsRequired = true,
								TypeName = typeof(string).FullName
							},
							new Parameter("Value")
							{
								IsRequired = true,
								TypeName = typeof(object).FullName
							}
						}
					}
				}
			};
		}

		/// <summary>
		/// Compares CommandName with the seven hard-coded command names, ignoring case, so
		/// get-automationvariable resolves to Get-AutomationVariable. Any other name returns null,
		/// which Run reports as not found.
		/// </summary>
		public PowerShellCommand GetAssetManagementCommand()
		{
			if (CommandName.Equals("Get-AutomationCertificate", StringComparison.InvariantCultureIgnoreCase))
				return GetGetAutomationCertificateCommand();
			if (CommandName.Equals("Get-AutomationPSCredential", StringComparison.InvariantCultureIgnoreCase))
				return GetGetAutomationCredentialCommand();
			if (CommandName.Equals("Get-AutomationConnection", StringComparison.InvariantCultureIgnoreCase))
				return GetGetAutomationConnectionCommand();
			if (CommandName.Equals("Get-AutomationVariable", StringComparison.InvariantCultureIgnoreCase))
				return GetGetAutomationVariableCommand();
			if (CommandName.Equals("Set-AutomationVariable", StringComparison.InvariantCultureIgnoreCase))
				return GetSetAutomationVariable();
			if (CommandName.Equals("Start-AutomationRunbook", StringComparison.InvariantCultureIgnoreCase))
				return GetStartAutomationRunbook();
			if (CommandName.Equals("Wait-AutomationJob", StringComparison.InvariantCultureIgnoreCase)) return GetWaitAutomationJob();
			return null;
		}

		public override int Run(string[] remainingArguments)
		{
			try
			{
				// A null result means that neither the hard-coded table nor Get-Command produced a
				// command with this name.
				var command = GetCommand();

				if (command == null)
				{
					Console.Out.WriteLine("The command " + CommandName + " was not found.");
					return -1;
				}

				// This must run before Serialize, so that the JSON of any command with at least
				// one parameter set names a default set.
				AssignDefaultParameterSet(command);

				var result = PowerShellCommandSerializer.Serialize(command);
				// Write adds no trailing newline, so standard output holds exactly the JSON text.
				Console.Out.Write(result);
				return 0;
			}
			catch (Exception e)
			{
				// Only the exception message is printed, with no stack trace. The exit code is the
				// same -1 as in the not-found case, so a caller cannot tell the two apart by exit
				// code.
				Console.Write(e.Message);
				return -1;
			}
		}

		private PowerShellCommand GetCommand()
		{
			// An empty module option, or the asset-management module name in any casing, is
			// answered from the hard-coded table, so those lookups never start PowerShell or reach
			// Get-Command.
			if (ModuleName.IsNullOrEmpty() || ModuleName.Equals("Orchestrator.AssetManagement.Cmdlets", StringComparison.InvariantCultureIgnoreCase))
				return GetAssetManagementCommand();

			using (var ps = PowerShell.Create())
			{
				// Get-Command accepts wildcards in -Name (for example Get-*) and can return
				// several matches, but only the first is converted. Convert follows an alias to
				// the command it resolves to.
				var command = ps.AddCommand("Get-Command")
					.AddParameter("Name", CommandName)
					.AddParameter("Module", ModuleName)
					.Invoke<CommandInfo>()
					.FirstOrDefault();

				return command?.Convert();
			}
		}
	}
}
