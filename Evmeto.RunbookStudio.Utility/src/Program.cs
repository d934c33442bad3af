/*
 * Finds every ConsoleCommand in this assembly, such as Get-Command or Get-Modules, dispatches the
 * arguments to the matching one and returns its result as the process exit code.
 */
using System;
using System.Collections.Generic;
using ManyConsole;

namespace Evmeto.RunbookStudio.Utility
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			var commands = GetCommands();
			return ConsoleCommandDispatcher.DispatchCommand(commands, args, Console.Out, false);
		}

		/// <summary>
		/// Lists the commands available in RunbookStudioUtil.exe.
		/// </summary>
		/// <returns>Console commands.</returns>
		public static IEnumerable<ConsoleCommand> GetCommands()
		{
			return ConsoleCommandDispatcher.FindCommandsInSameAssemblyAs(typeof(Program));
		}
	}
}
