// Stand-in for the ManyConsole package, which no registry here serves: finds the commands of an
// assembly and runs the one that the first argument names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Options;

namespace ManyConsole
{
    public static class ConsoleCommandDispatcher
    {
        /// <summary>
        /// Runs the command named by the first argument with the options that follow it. With no
        /// verb, an unknown verb, or a bad or missing option, it prints the usage and returns -1.
        /// </summary>
        public static int DispatchCommand(IEnumerable<ConsoleCommand> commands, string[] arguments, TextWriter consoleOut, bool skipExeInExpectedUsage = false)
        {
            var commandList = commands.ToList();
            var command = arguments.Length == 0
                ? null
                : commandList.FirstOrDefault(x => string.Equals(x.Command, arguments[0], StringComparison.OrdinalIgnoreCase));
            if (command == null)
            {
                consoleOut.WriteLine(arguments.Length == 0 ? "No command given." : "Unknown command: " + arguments[0]);
                consoleOut.WriteLine("Available commands are:");
                foreach (var each in commandList.OrderBy(x => x.Command))
                    consoleOut.WriteLine("    {0,-16} - {1}", each.Command, each.OneLineDescription);
                return -1;
            }

            string[] remaining;
            try
            {
                remaining = command.ParseOptions(arguments.Skip(1));
            }
            catch (OptionException e)
            {
                var exe = skipExeInExpectedUsage ? string.Empty : AppDomain.CurrentDomain.FriendlyName + " ";
                consoleOut.WriteLine(e.Message);
                consoleOut.WriteLine("Expected usage: " + exe + command.Command + " <options>");
                command.Options.WriteOptionDescriptions(consoleOut);
                return -1;
            }

            if (!command.SkipsSummary) consoleOut.WriteLine("Executing " + command.Command + ":");
            return command.Run(remaining);
        }

        /// <summary>
        /// Creates one instance of each concrete <see cref="ConsoleCommand"/> in the assembly of
        /// <paramref name="typeInSameAssembly"/>.
        /// </summary>
        public static IEnumerable<ConsoleCommand> FindCommandsInSameAssemblyAs(Type typeInSameAssembly)
        {
            return typeInSameAssembly.Assembly.GetTypes()
                .Where(x => typeof(ConsoleCommand).IsAssignableFrom(x) && !x.IsAbstract && x.GetConstructor(Type.EmptyTypes) != null)
                .OrderBy(x => x.Name)
                .Select(x => (ConsoleCommand)Activator.CreateInstance(x))
                .ToList();
        }
    }
}
