/*
 * Checks how SmartIntegrationModule reports discovery modules it cannot use: a missing assembly
 * file, no discovery class, and a class that is absent or is not a discovery gateway. In each case
 * DesignActivity throws RunbookStudioDiscoveryException. The missing-assembly case also shows that
 * FinalizeActivity fails the same way.
 */
using System.IO;
using Evmeto.RunbookStudio.Common.Exceptions;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services.Core;
using Xunit;

namespace EvmetoRunbookStudio.Tests.Services
{
    public class SmartIntegrationModuleTests
    {
        /// <summary>
        /// The services assembly is a real file that loads, so the failures in the tests that use
        /// it come from the class setting rather than from loading.
        /// </summary>
        private static readonly string ServicesAssembly = typeof(DesignContext).Assembly.Location;

        [Fact]
        public void AssemblyThatIsNotThereFailsBothDesignAndFinalize()
        {
            var path = Path.Combine(Path.GetTempPath(), "no-such-discovery.dll");
            var module = new SmartIntegrationModule(new DiscoveryInfo { DiscoveryAssemblyPath = path, DiscoveryClass = "X.Gateway" });

            var e = Assert.Throws<RunbookStudioDiscoveryException>(() => module.DesignActivity(new DesignContext()));
            // The message names the assembly path.
            Assert.Equal($"Failed to load discovery module '{path}'.", e.Message);
            Assert.Throws<RunbookStudioDiscoveryException>(() => module.FinalizeActivity(new FinalizeContext(new CommandActivity(new CommandActivityType("M", "C")))));
        }

        [Fact]
        public void MissingDiscoveryClassIsReported()
        {
            var module = new SmartIntegrationModule(new DiscoveryInfo { DiscoveryAssemblyPath = ServicesAssembly });

            var e = Assert.Throws<RunbookStudioDiscoveryException>(() => module.DesignActivity(new DesignContext()));
            // The message is matched exactly as the module produces it.
            Assert.Equal("Disovery class is not defined.", e.Message);
        }

        [Theory]
        [InlineData("Evmeto.RunbookStudio.Services.Core.NoSuchGateway")]
        [InlineData("Evmeto.RunbookStudio.Services.Core.DesignContext")]
        public void ClassThatIsNoDiscoveryGatewayFails(string discoveryClass)
        {
            var module = new SmartIntegrationModule(new DiscoveryInfo { DiscoveryAssemblyPath = ServicesAssembly, DiscoveryClass = discoveryClass });

            Assert.Throws<RunbookStudioDiscoveryException>(() => module.DesignActivity(new DesignContext()));
        }
    }
}
