/*
 * Adapts a discovery module loaded from disk to ISmartIntegrationModule. The gateway is created on
 * the first DesignActivity or FinalizeActivity call: the assembly is loaded from
 * DiscoveryAssemblyPath, then an instance of DiscoveryClass is created and cast to
 * IDiscoveryGateway. Any exception, whether from loading or from the gateway call, reaches callers
 * as a RunbookStudioDiscoveryException that keeps its message and holds it as the inner exception.
 */
using System;
using System.IO;
using System.Reflection;
using Evmeto.IntegrationModule.Discovery;
using Evmeto.RunbookStudio.Common.Exceptions;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Services.Core
{
    public class SmartIntegrationModule : ISmartIntegrationModule
    {
        private readonly Lazy<IDiscoveryGateway> _discoveryGateway;
        private readonly DiscoveryInfo _discoveryInfo;

        public SmartIntegrationModule(DiscoveryInfo discoveryInfo)
        {
            _discoveryInfo = discoveryInfo;
            // A Lazy built from a factory caches any exception the factory throws, so a failed
            // load is rethrown on later calls rather than retried.
            _discoveryGateway = new Lazy<IDiscoveryGateway>(LoadDiscoveryGateway);
        }

        public void DesignActivity(IDesignContext context)
        {
            try
            {
                // Reading Value here runs the loader on first use, so load failures land in the
                // catches below too.
                _discoveryGateway.Value.DesignActivity(context);
            }
            catch (DiscoveryException e)
            {
                throw new RunbookStudioDiscoveryException(e.Message, e);
            }
            catch (Exception e)
            {
                throw new RunbookStudioDiscoveryException(e.Message, e);
            }
        }

        public void FinalizeActivity(IFinalizeContext context)
        {
            try
            {
                _discoveryGateway.Value.FinalizeActivity(context);
            }
            catch (DiscoveryException e)
            {
                throw new RunbookStudioDiscoveryException(e.Message, e);
            }
            catch (Exception e)
            {
                throw new RunbookStudioDiscoveryException(e.Message, e);
            }
        }

        private IDiscoveryGateway LoadDiscoveryGateway()
        {
            var assembly = LoadDiscoveryModule();
            return LoadDiscoveryGateway(assembly);
        }

        private IDiscoveryGateway LoadDiscoveryGateway(Assembly assembly)
        {
            var discoveryClass = _discoveryInfo.DiscoveryClass;
            if (discoveryClass == null) throw new RunbookStudioDiscoveryException("Disovery class is not defined.");

            try
            {
                // CreateInstance returns null for a class name that isn't found in the assembly,
                // and that null then fails at the gateway call, where it is wrapped. A type that
                // doesn't implement IDiscoveryGateway throws InvalidCastException, which the
                // calling method's catch wraps.
                return (IDiscoveryGateway)assembly.CreateInstance(discoveryClass);
            }
            catch (IOException e)
            {
                throw new RunbookStudioDiscoveryException($"Failed to create an instance of the discovery resource '{_discoveryInfo.DiscoveryClass}'",e);
            }
        }

        private Assembly LoadDiscoveryModule()
        {
            try
            {
                // If the path is bad or the file can't be loaded, the error is rethrown with the
                // path in its message.
                return Assembly.LoadFrom(_discoveryInfo.DiscoveryAssemblyPath);
            }
            catch (Exception e)
            {
                throw new RunbookStudioDiscoveryException($"Failed to load discovery module '{_discoveryInfo.DiscoveryAssemblyPath}'.", e);
            }
        }
    }
}
