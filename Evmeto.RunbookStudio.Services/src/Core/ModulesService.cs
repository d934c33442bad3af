/*
 * Keeps a list of installed PowerShell modules and the connection types they declare. It gets this
 * list by running an external utility and then reading JSON side files that sit next to each
 * module. RefreshAsync runs the refresh on the thread pool and replaces the whole module cache in
 * one Edit batch. During that batch it also clears and refills the connection-type dictionary.
 * SmartModules and DumbModules are live filtered views of the same cache, split by whether a
 * module has discovery info. Dispose releases the cache and both views together.
 */
using DynamicData;
using DynamicData.Kernel;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace Evmeto.RunbookStudio.Services.Core
{
    public sealed class ModulesService : IModulesService, IDisposable
    {
        /// <summary>
        /// Keyed by ConnectionTypeName and rebuilt on every Refresh; if two modules declare the
        /// same name, the one processed last replaces the earlier entry.
        /// </summary>
        private readonly Dictionary<string, ConnectionType> _connectionTypes;
        /// <summary>
        /// Keyed by module Name, so a later module with the same name replaces the earlier one in
        /// the cache.
        /// </summary>
        private readonly SourceCache<PowerShellModule, string> _modules;
        private readonly IFileService _fileService;
        private readonly IDisposable _cleanUp;

        public ModulesService(IFileService fileService)
        {
            _fileService = Ensure.Any.IsNotNull(fileService, nameof(fileService));
            _modules = new SourceCache<PowerShellModule, string>(x => x.Name);
            _connectionTypes = new Dictionary<string, ConnectionType>();

            // These views update as the cache changes and are disposed together with it through
            // _cleanUp.
            SmartModules = _modules.Connect(IsSmartModule).AsObservableCache();
            DumbModules = _modules.Connect(IsDumbModule).AsObservableCache();

            _cleanUp = new CompositeDisposable(_modules, SmartModules, DumbModules);
        }

        private static bool IsSmartModule(PowerShellModule module)
        {
            return module.DiscoveryType != null;
        }

        private static bool IsDumbModule(PowerShellModule module)
        {
            return module.DiscoveryType == null;
        }

        public IObservableCache<PowerShellModule, string> SmartModules { get; }
        public IObservableCache<PowerShellModule, string> DumbModules { get; }

        public IEnumerable<PowerShellModule> ListModules(Func<PowerShellModule, bool> predicate = null)
        {
            if (predicate == null)
            {
                // Results are always sorted by Name, whether or not a filter is given.
                return _modules.Items.OrderBy(x => x.Name);
            }

            return _modules.Items.Where(predicate).OrderBy(x => x.Name);
        }

        public Optional<PowerShellModule> LookupModule(string name)
        {
            return _modules.Lookup(name);
        }

        public bool TryGetSmartConnectionType(string name, out ConnectionType result)
        {
            // Lookup returns an Optional, so HasValue tells whether the name was present without a
            // second dictionary access.
            var lookup = _connectionTypes.Lookup(name);
            result = lookup.ValueOrDefault();

            return lookup.HasValue;
        }

        public ConnectionType GetSmartConnectionType(string name)
        {
            return _connectionTypes.Lookup(name).ValueOrDefault();
        }

        public IEnumerable<ConnectionType> ListSmartConnectionTypes()
        {
            return _connectionTypes.Values;
        }

        public IEnumerable<DiscoveryInfo> ListDiscoveryInfo()
        {
            return
                _modules.Items
                    .Select(x => x.DiscoveryType)
                    .Where(x => x != null);
        }

        public async Task RefreshAsync()
        {
            // Runs the external process and the file reads off the calling thread.
            await Task.Run(() => Refresh());
        }

        private void Refresh()
        {
            IList<PowerShellModule> modules = ListPowerShellModules();
            // Clearing and refilling inside one Edit publishes the new contents as a single change
            // set.
            _modules.Edit(updater =>
            {
                updater.Clear();
                _connectionTypes.Clear();

                // Modules with no commands are left out of the cache entirely.
                foreach (var module in modules.Where(x => x.Commands.Any()))
                {
                    updater.AddOrUpdate(module);

                    // Modules without a path are still cached, but no side files are looked for.
                    if (module.Path.IsNullOrEmpty())
                    {
                        continue;
                    }

                    if (TryReadDiscoveryType(module, out DiscoveryInfo discoveryInfo))
                    {
                        module.DiscoveryType = discoveryInfo;
                    }

                    if (TryReadSmartConnectionType(module, out ConnectionType connectionType))
                    {
                        _connectionTypes[connectionType.ConnectionTypeName] = connectionType;
                        module.ConnectionType = connectionType;
                    }
                }
            });
        }

        private static IList<PowerShellModule> ListPowerShellModules()
        {
            return
                InvokeRunbookUtility("Get-Modules")
                .DeserializeObject<IList<PowerShellModule>>()
                ?? new List<PowerShellModule>();
        }

        public bool TryGetAzureConnectionType(string moduleName, out ConnectionType result)
        {
            Ensure.That(moduleName, nameof(moduleName)).IsNotNullOrEmpty();

            var moduleResult = LookupModule(moduleName);
            if (moduleResult.HasValue)
            {
                // Reads only "<Name>-Automation.json" and reports success as soon as that file
                // exists and has been read.
                return TryReadAzureConnectionType(moduleResult.Value, out result);
            }

            result = null;
            return false;
        }

        private bool TryReadAzureConnectionType(PowerShellModule module, out ConnectionType result)
        {
            result = null;
            string moduleRoot = Path.GetDirectoryName(module.Path);

            if (moduleRoot == null)
            {
                return false;
            }

            string autoFilePath = Path.Combine(moduleRoot, $"{module.Name}-Automation.json");

            if (!_fileService.FileExists(autoFilePath))
            {
                return false;
            }

            string contents = _fileService.ReadAllText(autoFilePath);
            result = contents.DeserializeObject<ConnectionType>();

            return true;
        }

        private bool TryReadDiscoveryType(PowerShellModule module, out DiscoveryInfo result)
        {
            result = null;
            string moduleRoot = Path.GetDirectoryName(module.Path);

            if (moduleRoot == null)
            {
                return false;
            }

            // For a module at C:\M\Foo\Foo.psd1 this reads C:\M\Foo\Foo-Discovery.json.
            string discoFilePath = Path.Combine(moduleRoot, $"{module.Name}-Discovery.json");
            if (!_fileService.FileExists(discoFilePath))
            {
                return false;
            }

            string text = _fileService.ReadAllText(discoFilePath);
            result = text.DeserializeObject<DiscoveryInfo>();

            if (result?.DiscoveryAssembly == null)
            {
                return false;
            }

            // DiscoveryAssembly is taken as relative to the module folder; for example
            // Foo.Disco.dll becomes C:\M\Foo\Foo.Disco.dll.
            result.DiscoveryAssemblyPath = Path.Combine(moduleRoot, result.DiscoveryAssembly);

            return true;
        }
        private bool TryReadSmartConnectionType(PowerShellModule module, out ConnectionType result)
        {
            result = null;
            string moduleRoot = Path.GetDirectoryName(module.Path);

            if (moduleRoot == null)
            {
                return false;
            }

            string connFilePath = Path.Combine(moduleRoot, $"{module.Name}-Connection.json");

            // Prefers "<Name>-Connection.json" and falls back to "<Name>-Automation.json" only
            // when the first file is missing.
            if (!_fileService.FileExists(connFilePath))
            {
                connFilePath = Path.Combine(moduleRoot, $"{module.Name}-Automation.json");

                if (!_fileService.FileExists(connFilePath))
                {
                    return false;
                }
            }

            string contents = _fileService.ReadAllText(connFilePath);
            result = contents.DeserializeObject<ConnectionType>();

            return result != null;
        }

        internal static string InvokeRunbookUtility(string arguments)
        {
            var process = new Process()
            {
                StartInfo = new ProcessStartInfo("RunbookStudioUtil.exe", arguments)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardOutput = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                },
            };

            process.Start();
            // Standard output is read to the end before WaitForExit, so the child process cannot
            // block on a full output pipe.
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            // Only exit code -1 counts as failure, and the captured output becomes the exception
            // message; any other code returns the output.
            if (process.ExitCode == -1)
            {
                throw new InvalidOperationException(output);
            }

            return output;
        }

        public void Dispose()
        {
            _cleanUp?.Dispose();
        }
    }
}
