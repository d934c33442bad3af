/*
 * Prints the machine's hardware UUID and exits with 0. The value is the UUID property of the first
 * Win32_ComputerSystemProduct object that Get-WmiObject returns. When no usable value is found, it
 * prints nothing and exits with -1.
 */
using System;
using System.Linq;
using System.Management.Automation;
using ManyConsole;

namespace Evmeto.RunbookStudio.Utility.Command
{
	public class GetSystemIdCommand : ConsoleCommand
	{
		public GetSystemIdCommand()
		{
			this.SkipsCommandSummaryBeforeRunning();
			this.IsCommand("Get-SystemId", "");
		}

		public override int Run(string[] remainingArguments)
		{
			try
			{
				if (TryGetSystemId(out var guid))
				{
					Console.Out.Write(guid);
					return 0;
				}

				return -1;
			}
			catch (Exception e)
			{
				Console.Write(e.Message);
				return -1;
			}
		}

		private static bool TryGetSystemId(out string result)
		{
			result = null;

			using (var ps = PowerShell.Create())
			{
				var uuid = ps.AddCommand("Get-WmiObject")
					.AddArgument("Win32_ComputerSystemProduct")
					.Invoke().FirstOrDefault()
					?.Properties["UUID"]?.Value;

				if (uuid == null) return false;

				// A string UUID is passed through unchanged. A Guid is formatted as D, which gives
				// 32 hex digits in groups of 8-4-4-4-12. Any other type counts as not found.
				switch (uuid)
				{
					case string value:
						result = value;
						return true;
					case Guid guid:
						result = guid.ToString("D");
						return true;
					default:
						result = null;
						return false;
				}
			}
		}
	}
}
