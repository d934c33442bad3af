/*
 * Runs each verb with its command-line arguments through Run and checks two things: the exit code
 * (0 on success, -1 on failure) and the captured console text. On success that text is JSON,
 * turned back into PowerShellModule or PowerShellCommand. On failure it is a plain message or the
 * usage. Parameter sets reported for an installed command are compared with what PowerShell's own
 * Get-Command returns in this process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Utility;
using Xunit;

namespace RunbookStudioUtil.Tests
{
    /// <summary>
    /// Runs the utility's verbs through Program.Main and reads their output as Evmeto.RunbookStudio.Services does. One class,
    /// so the tests never share the redirected console at the same time.
    /// </summary>
    public class UtilityCommandTests
    {
        /// <summary>
        /// Swaps Console.Out for a StringWriter around Program.Main. The finally block restores the
        /// original writer even if Main throws, so later tests do not write into a stale buffer.
        /// </summary>
        private static (int Code, string Output) Run(params string[] args)
        {
            var original = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                // Main runs before ToString is evaluated, so the captured text includes everything
                // the verb printed.
                return (Program.Main(args), writer.ToString());
            }
            finally
            {
                Console.SetOut(original);
            }
        }

        [Fact]
        public void GetModulesListsTheAssetModuleFirstThenTheInstalledModules()
        {
            // Only the asset module's position is fixed, at index 0. The other modules are looked
            // up by name, so their order is not tested.
            var (code, output) = Run("Get-Modules");

            Assert.Equal(0, code);
            var modules = output.DeserializeObject<IList<PowerShellModule>>();
            Assert.Equal("Orchestrator.AssetManagement.Cmdlets", modules[0].Name);
            Assert.Contains("Get-AutomationVariable", modules[0].Commands);
            var utility = modules.Single(x => x.Name == "Microsoft.PowerShell.Utility");
            Assert.Contains("Get-Date", utility.Commands);
            // The reported path must name a file that exists on disk.
            Assert.True(File.Exists(utility.Path));
            Assert.Contains("Get-Command", modules.Single(x => x.Name == "Microsoft.PowerShell.Core").Commands);
        }

        [Fact]
        public void GetModuleGivesTheInstalledModule()
        {
            // Options are passed as --name=VALUE.
            var (code, output) = Run("Get-Module", "--module=Microsoft.PowerShell.Utility");

            Assert.Equal(0, code);
            var module = output.DeserializeObject<PowerShellModule>();
            Assert.Contains("Get-Date", module.Commands);
            Assert.False(string.IsNullOrEmpty(module.Version));
        }

        [Fact]
        public void GetCommandGivesTheParameterSetsOfAnInstalledCommand()
        {
            var (code, output) = Run("Get-Command", "--module=Microsoft.PowerShell.Utility", "--name=Get-Date");

            Assert.Equal(0, code);
            var command = output.DeserializeObject<PowerShellCommand>();
            using (var ps = PowerShell.Create())
            {
                // Expected set names come from a fresh PowerShell instance and must match in the
                // same order.
                var expected = ps.AddCommand("Get-Command").AddParameter("Name", "Get-Date").Invoke<CommandInfo>().Single();
                Assert.Equal(expected.ParameterSets.Select(x => x.Name), command.ParameterSets.Select(x => x.Name));
            }
            Assert.Equal("Microsoft.PowerShell.Utility", command.ModuleName);
            // Exactly one parameter set may be marked default.
            Assert.Single(command.ParameterSets, x => x.IsDefault);
            Assert.Contains(command.ParameterSets[0].Parameters, x => x.Id == "Date" && x.TypeName == "System.DateTime");
        }

        [Fact]
        public void GetCommandDescribesTheAssetCommandsItself()
        {
            // An empty module and a lower-case name must still resolve the asset command, returned
            // with its canonical casing.
            var (code, output) = Run("Get-Command", "--module=", "--name=get-automationvariable");

            Assert.Equal(0, code);
            var command = output.DeserializeObject<PowerShellCommand>();
            Assert.Equal("Get-AutomationVariable", command.Name);
            Assert.Equal("Orchestrator.AssetManagement.Cmdlets", command.ModuleName);
            // The asset command is expected to have a single parameter set, in which Name is
            // required.
            Assert.True(command.ParameterSets.Single().Parameters.Single(x => x.Id == "Name").IsRequired);
        }

        [Fact]
        public void GetCommandOfAnUnknownCommandFails()
        {
            var (code, output) = Run("Get-Command", "--module=Microsoft.PowerShell.Utility", "--name=Get-Nothing");

            Assert.Equal(-1, code);
            // Trim drops the trailing line break before the exact comparison.
            Assert.Equal("The command Get-Nothing was not found.", output.Trim());
        }

        [Fact]
        public void AMissingOptionPrintsTheUsage()
        {
            // Leaving out --name must fail with -1 and print both the missing option and the usage
            // line for it.
            var (code, output) = Run("Get-Command", "--module=Microsoft.PowerShell.Utility");

            Assert.Equal(-1, code);
            Assert.Contains("Missing option: name", output);
            Assert.Contains("--name=VALUE", output);
        }

        [Fact]
        public void GetSystemIdEndsInItsErrorPathWithoutWmi()
        {
            // The test expects the error path: exit code -1 and output mentioning Get-WmiObject,
            // which the test's name ties to running without WMI.
            var (code, output) = Run("Get-SystemId");

            Assert.Equal(-1, code);
            Assert.Contains("Get-WmiObject", output);
        }
    }
}
