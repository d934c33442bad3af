// Stand-in for the ManyConsole package, which no registry here serves: the command base class with
// the members that RunbookStudioUtil's commands call.
using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Options;

namespace ManyConsole
{
    /// <summary>
    /// A verb of a console program: its name, its options and what it runs.
    /// </summary>
    public abstract class ConsoleCommand
    {
        private readonly HashSet<string> _givenOptions = new HashSet<string>();
        private readonly List<string> _requiredOptions = new List<string>();

        protected ConsoleCommand()
        {
            Options = new OptionSet();
            OneLineDescription = string.Empty;
        }

        /// <summary>
        /// Gets the verb that selects this command.
        /// </summary>
        internal string Command { get; private set; }

        /// <summary>
        /// Gets the description shown in the list of commands.
        /// </summary>
        internal string OneLineDescription { get; private set; }

        /// <summary>
        /// Gets the options that this command parses.
        /// </summary>
        internal OptionSet Options { get; }

        /// <summary>
        /// Gets a value indicating whether the dispatcher runs the command without printing a summary first.
        /// </summary>
        internal bool SkipsSummary { get; private set; }

        public ConsoleCommand IsCommand(string command, string oneLineDescription = "")
        {
            Command = command;
            OneLineDescription = oneLineDescription;
            return this;
        }

        /// <summary>
        /// Adds an option that must be given; its value goes to <paramref name="action"/>.
        /// </summary>
        public ConsoleCommand HasRequiredOption(string prototype, string description, Action<string> action)
        {
            var name = prototype.TrimEnd('=', ':').Split('|').OrderByDescending(x => x.Length).First();
            _requiredOptions.Add(name);
            Options.Add(prototype, description, x =>
            {
                _givenOptions.Add(name);
                action(x);
            });
            return this;
        }

        public ConsoleCommand SkipsCommandSummaryBeforeRunning()
        {
            SkipsSummary = true;
            return this;
        }

        /// <summary>
        /// Parses the arguments after the verb and gives back those that are no option.
        /// </summary>
        /// <exception cref="OptionException">An option is malformed or a required option is missing.</exception>
        internal string[] ParseOptions(IEnumerable<string> arguments)
        {
            _givenOptions.Clear();
            var remaining = Options.Parse(arguments);
            var missing = _requiredOptions.Where(x => !_givenOptions.Contains(x)).ToList();
            if (missing.Any()) throw new OptionException("Missing option: " + string.Join(", ", missing), missing.First());
            return remaining.ToArray();
        }

        /// <summary>
        /// Runs the command; the result is the process exit code.
        /// </summary>
        public abstract int Run(string[] remainingArguments);
    }
}
