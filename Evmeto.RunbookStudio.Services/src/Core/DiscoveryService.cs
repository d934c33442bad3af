using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Disposables;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Kernel;
using EnsureThat;
using Newtonsoft.Json;
using Evmeto.IntegrationModule.Discovery;
using Evmeto.RunbookStudio.Common.Exceptions;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models.Extensions;
using static Evmeto.RunbookStudio.Common.Extensions.CollectionExtensions;
using static Evmeto.RunbookStudio.Common.Extensions.JsonExtensions;
using static Evmeto.RunbookStudio.Common.Extensions.StringExtensions;
using static Evmeto.RunbookStudio.Common.Exceptions.ExceptionFactory;
using Evmeto.RunbookStudio.Interfaces;

namespace Evmeto.RunbookStudio.Services.Core
{
    /// <summary>
    /// Provides methods for querying and invoking smart activities in PowerShell modules.
    /// </summary>
    public sealed class DiscoveryService : ServiceBase, IDiscoveryService
    {
        private const uint MaxMostRecentActivities = 10;
        private readonly IDisposable _cleanUp;
        private readonly ConcurrentDictionary<string, PowerShellCommand> _commands;
        private readonly Dictionary<string, ISmartIntegrationModule> _smartModules;
        private readonly SourceList<FavoriteActivity> _recentActivities;

        /// <summary>
        /// Initializes a new instance of the <see cref="DiscoveryService" /> class.
        /// </summary>
        /// <param name="workingDir">The working dir.</param>
        /// <param name="database">The database.</param>
        /// <param name="fileService">The file service.</param>
        /// <param name="messageService">The message service.</param>
        /// <param name="tenantService">The tenant service.</param>
        /// <exception cref="System.ArgumentNullException">workingDir
        /// or
        /// fileService
        /// or
        /// database</exception>
        public DiscoveryService(string workingDir, IObjectDatabase database, IFileService fileService, IMessageService messageService, ITenantService tenantService)
            : base(messageService)
        {
            WorkingDir = Ensure.String.IsNotNullOrEmpty(workingDir, nameof(workingDir));
            EnsureArg.IsNotNull(fileService, nameof(fileService));
            EnsureArg.IsNotNull(database, nameof(database));

            _commands = new ConcurrentDictionary<string, PowerShellCommand>();
            _smartModules = new Dictionary<string, ISmartIntegrationModule>();

            Modules = new ModulesService(fileService);
            Connections = new ConnectionService(database, fileService, Modules, tenantService);
            Favorites = new FavoritesService(workingDir, fileService, Modules);
            _recentActivities = new SourceList<FavoriteActivity>();
            RecentActivities = _recentActivities.AsObservableList();

            // Connections is not included here, so it is not disposed together with this service.
            _cleanUp = new CompositeDisposable(Modules, Favorites, _recentActivities);
        }

        /// <summary>
        /// Gets the working directory.
        /// </summary>
        /// <value>
        /// The working directory.
        /// </value>
        public string WorkingDir { get; }

        /// <summary>
        /// Gets the connection service.
        /// </summary>
        /// <value>
        /// The connection service.
        /// </value>
        public IConnectionService Connections { get; }

        /// <summary>
        /// Asynchronously invokes a smart activity for design purposes.
        /// </summary>
        /// <param name="activity">The activity.</param>
        /// <param name="changedParameter">The changedParameter.</param>
        /// <returns>A <see cref="Task{SmartDesign}"/> representing the asynchronous operation.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="activity"/> is <see langword="null"/>.</exception>
        /// <exception cref="PowerShellCommandNotFoundException">The PowerShell command could not be found.</exception>
        public async Task<SmartDesign> DesignSmartActivityAsync(SmartActivity activity, string changedParameter)
        {
            Ensure.Any.IsNotNull(activity, nameof(activity));

            // Without a connection there is nothing to evaluate, so an empty design is returned
            // without going to the thread pool.
            if (activity.ConnectionId.IsNullOrEmpty())
            {
                return new SmartDesign();
            }

            return await Task.Run(() => DesignSmartActivity(activity, changedParameter));
        }

        /// <summary>
        /// Retrieves the favorites service.
        /// </summary>
        /// <value>
        /// The favorites service.
        /// </value>
        public IFavoritesService Favorites { get; }

        /// <summary>
        /// Finalizes the smart activity by evaluating all dynamic parameters and filters.
        /// </summary>
        /// <param name="activity">The activity.</param>
        /// <param name="options">The options</param>
        /// <returns>The resulting command activity.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="activity"/> is <see langword="null"/>.</exception>
        /// <exception cref="RunbookStudioExecutionException">An error has occurred while finalizing the activity.</exception>
        /// <exception cref="ConnectionNotFoundException">The connection could not be found.</exception>
        /// <exception cref="SmartActivityParameterNotFoundException">A smart parameter could not be found.</exception>
        /// <exception cref="SmartActivityEvaluationException">A smart parameter could not be evaluated.</exception>
        /// <exception cref="PowerShellCommandNotFoundException">The PowerShell command could not be found.</exception>
        public CommandActivity FinalizeSmartActivity(SmartActivity activity, FinalizeOptions options = null)
        {
            EnsureArg.IsNotNull(activity);

            // A null options argument is treated as default options, so Force is off.
            var commandActivity = CreateCommandActivity(activity, options ?? new FinalizeOptions());
            commandActivity.Name = activity.Name;
            commandActivity.Description = activity.Description;
            commandActivity.ExceptionsToErrors = activity.ExceptionsToErrors;
            commandActivity.CustomParameters = activity.CustomParameters;
            commandActivity.IsCheckpoint = activity.IsCheckpoint;
            // The loop exit condition is always wrapped in a new ConditionalExpression rather than
            // being shared with the smart activity.
            commandActivity.LoopExitCondition = new ConditionalExpression(activity.LoopExitCondition);
            commandActivity.LoopDelay = activity.LoopDelay;
            commandActivity.Position = activity.Position;
            commandActivity.CustomParameters = activity.CustomParameters;
            return commandActivity;
        }

        /// <summary>
        /// Gets a cmdlet given the specified cmdlet name.
        /// </summary>
        /// <param name="moduleName">Name of the module.</param>
        /// <param name="commandName">Name of the command.</param>
        /// <returns>The cmdlet.</returns>
        /// <exception cref="PowerShellCommandNotFoundException">The PowerShell command could not be found.</exception>
        public PowerShellCommand GetCommand(string moduleName, string commandName)
        {
            if (TryGetCommand(moduleName, commandName, out PowerShellCommand result))
            {
                return result;
            }

            throw new PowerShellCommandNotFoundException($"Failed to load PowerShell command {commandName}.");
        }

        /// <summary>
        /// Gets a cmdlet given the specified cmdlet name.
        /// </summary>
        /// <param name="moduleName">Name of the module.</param>
        /// <param name="commandName">Name of the command.</param>
        /// <returns>The cmdlet.</returns>
        /// <exception cref="PowerShellCommandNotFoundException">The PowerShell command could not be found.</exception>
        public async Task<PowerShellCommand> GetCommandAsync(string moduleName, string commandName)
        {
            return await Task.Run(() => GetCommand(moduleName, commandName));
        }

        /// <summary>
        /// Gets the modules service.
        /// </summary>
        /// <value>
        /// The modules service.
        /// </value>
        public IModulesService Modules { get; }

        /// <summary>
        /// Gets a list of most recently used smart activities.
        /// </summary>
        public IObservableList<FavoriteActivity> RecentActivities { get; }

        /// <summary>
        /// Tries to get the specified cmdlet.
        /// </summary>
        /// <param name="moduleName">Name of the module.</param>
        /// <param name="commandName">Name of the cmdlet.</param>
        /// <param name="result">The result.</param>
        /// <returns><see langword="true"/> if the cmdlet was found, otherwise <see langword="false"/>.</returns>
        public bool TryGetCommand(string moduleName, string commandName, out PowerShellCommand result)
        {
            // The cache key joins module and command with a dot. Because of this, the key alone
            // cannot tell a module "A.B" with command "C" apart from module "A" with command
            // "B.C".
            var commandFullName = $"{moduleName}.{commandName}";
            // A null result is cached as well, so a command that was not found once is never
            // looked up again and stays missing until the service is recreated. GetOrAdd may run
            // the factory more than once under contention, but only one value is kept.
            result = _commands.GetOrAdd(commandFullName, _ => DoGetCommand(moduleName, commandName));
            return result != null;
        }

        /// <summary>
        /// Tries to get the module with the specified name.
        /// </summary>
        /// <param name="moduleName">Name of the module.</param>
        /// <param name="result">The result.</param>
        /// <returns><see langword="true"/> if the module was found, otherwise <see langword="false"/>.</returns>
        public bool TryGetModule(string moduleName, out PowerShellModule result)
        {
            var moduleOption = Modules.LookupModule(moduleName);
            result = moduleOption.ValueOrDefault();
            return moduleOption.HasValue;
        }

        /// <summary>
        /// Lists the names of all modules referenced by a smart activity but not installed.
        /// </summary>
        /// <param name="runbook">The runbook.</param>
        /// <returns>The list of modules.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="runbook"/> is <see langword="null"/>.</exception>
        public IEnumerable<string> ListUnsupportedModules(IGraphicalRunbook runbook)
        {
            Ensure.Any.IsNotNull(runbook, nameof(runbook));

            // A module name is reported once however many activities use it.
            return runbook.Activities.OfType<SmartActivity>()
                          .Select(x => x.ActivityType.ModuleName)
                          .Distinct()
                          .Where(x => !Modules.LookupModule(x).HasValue)
                          .ToList();// Call ToList() to avoid double iteration over the same source
        }

        /// <summary>
        /// Adds activity to the list of most recently used activities.
        /// </summary>
        /// <param name="activity">The activity.</param>
        public void UpdateRecentlyUsed(Models.Activity activity)
        {
            string moduleName;
            string commandName;
            switch (activity)
            {
                case CommandActivity commandActivity:
                    moduleName = commandActivity.ActivityType.ModuleName;
                    commandName = commandActivity.ActivityType.CommandName;
                    break;
                case SmartActivity smartActivity:
                    moduleName = smartActivity.ActivityType.ModuleName;
                    commandName = smartActivity.ActivityType.CommandName;
                    break;
                default:
                    return;
            }

            // Activities without a module name are never recorded.
            if (moduleName.IsNullOrEmpty())
            {
                return;
            }

            _recentActivities.Edit(updater =>
            {
                var activityToAdd = new FavoriteActivity(moduleName, commandName);
                // An activity that is already present is left in place and is not moved to the
                // end, so the order reflects the first use rather than the latest use.
                if (updater.Contains(activityToAdd))
                {
                    return;
                }

                // The list is kept at MaxMostRecentActivities entries by dropping the oldest entry
                // at index 0. The check uses == because the list only ever grows one entry at a
                // time.
                if (updater.Count == MaxMostRecentActivities)
                {
                    updater.RemoveAt(0);
                }

                updater.Add(activityToAdd);
            });
        }

        /// <summary>
        /// Temporarily invokes the smart activity.
        /// </summary>
        /// <param name="activity">The activity.</param>
        /// <param name="changedParameter">The changed parameter.</param>
        /// <returns>The result of the smart activity.</returns>
        public SmartDesign DesignSmartActivity(SmartActivity activity, string changedParameter)
        {
            Ensure.Any.IsNotNull(activity, nameof(activity));

            if (activity.ConnectionId.IsNullOrEmpty())
            {
                return new SmartDesign();
            }

            // Only connections of the active tenant are searched.
            var smartConnection = GetSmartConnection(activity.ConnectionId)
                                 .ValueOrThrow(() => ConnectionNotFoundException(activity.ConnectionId));

            var context = new DesignContext
            {
                ActivityName = activity.ActivityType.CommandName,
                ChangedProperty = changedParameter
            };

            context.Properties.AddRange(activity.SmartValues);
            // Connection values are appended after the activity's smart values. This order is the
            // reverse of the one used in CreateCommandActivity.
            context.Properties.AddRange(smartConnection.Values.Select(x => new KeyValuePair<string, string>(x.Key, x.Value.Value)));

            GetSmartModule(activity.ActivityType.ModuleName)
                .DesignActivity(context);

            return context.SmartDesign;
        }

        private Optional<SmartConnection> GetSmartConnection(string nameOrId)
        {
            if (!Connections.TryGetActiveTenantSmartConnection(nameOrId, out var result))
            {
                return Optional.None<SmartConnection>();
            }

            return result;
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public async Task InitializeAsync()
        {
            // Modules are refreshed first because the favorites and connections services were
            // built on top of them, and FavoritesService filters its entries by installed modules.
            await Modules.RefreshAsync();
            await Favorites.RefreshAsync();
            await Connections.RefreshAsync();
        }

        protected override void Dispose(bool disposing)
        {
            _cleanUp?.Dispose();
            base.Dispose(disposing);
        }

        private CommandActivity CreateCommandActivity(SmartActivity smartActivity, FinalizeOptions options)
        {
            // GetCommand runs first, so an unknown command throws even when the activity has no
            // connection or when Force is set.
            var activity = new CommandActivity(new CommandActivityType(GetCommand(smartActivity.ActivityType.ModuleName, smartActivity.ActivityType.CommandName)), smartActivity.Id);

            if (smartActivity.ConnectionId.IsNullOrEmpty())
            {
                return activity;
            }

            // A missing connection fails the finalize step unless options.Force is set. With
            // Force, the plain command activity is returned without its smart parameters.
            var connection = GetSmartConnection(smartActivity.ConnectionId).ValueOrDefault();
            if (connection == null)
            {
                if (!options.Force)
                {
                    throw ConnectionNotFoundException(smartActivity.ConnectionId);
                }
                else
                {
                    return activity;
                }
            }

            try
            {
                var context = new FinalizeContext(activity, options);
                // Connection values are added before the activity's smart values. ToDictionary
                // throws on duplicate connection keys.
                context.Properties.AddRange(connection.Values.ToDictionary(x => x.Key, x => x.Value.Value));
                context.Properties.AddRange(smartActivity.SmartValues);
                context.ParameterDefinitions.AddRange(smartActivity.Design.Parameters);
                context.FilterDefinitions.AddRange(smartActivity.Design.Filters);
                context.ParameterValues.AddRange(smartActivity.Parameters);
                context.FilterValues.AddRange(smartActivity.Filters);

                GetSmartModule(smartActivity.ActivityType.ModuleName)
                    .FinalizeActivity(context);

                return context.CommandActivity;
            }
            catch (RunbookStudioException) when (options.Force)
            {
                return activity;
            }
        }

        private static Exception DiscoveryInfoNotFoundException(string moduleName)
        {
            return new RunbookStudioDiscoveryException($"Failed to retrieve discovery information for the module '{moduleName}'.");
        }

        private static PowerShellCommand DoGetCommand(string moduleName, string commandName)
        {
            try
            {
                return InvokeRunbookUtility($"Get-Command --module={QuoteArgument(moduleName)} --name={QuoteArgument(commandName)}")
                           .DeserializeObject<PowerShellCommand>();
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        private static string QuoteArgument(string value)
        {
            // Doubles any run of backslashes that precedes a quote and then escapes the quote, so
            // the utility receives the text unchanged. For example, a\" becomes a\\\" inside the
            // quotes.
            var escaped = Regex.Replace(value ?? string.Empty, @"(\\*)""", @"$1$1\""");
            // Trailing backslashes are doubled so that they cannot escape the closing quote added
            // below. For example, the value c:\dir\ becomes "c:\dir\\".
            escaped = Regex.Replace(escaped, @"(\\+)$", "$1$1");
            return $"\"{escaped}\"";
        }

        private ISmartIntegrationModule GetSmartModule(string moduleName)
        {
            // Modules are cached per name in a plain Dictionary, so access is guarded by a lock.
            // DesignSmartActivityAsync calls this method from the thread pool.
            lock (_smartModules)
            {
                if (_smartModules.TryGetValue(moduleName, out ISmartIntegrationModule module))
                {
                    return module;
                }

                var powerShellModule = Modules.LookupModule(moduleName).ValueOrDefault();
                // A module that is not installed and a module without discovery information both
                // produce the same exception.
                if (powerShellModule?.DiscoveryType == null)
                {
                    throw DiscoveryInfoNotFoundException(moduleName);
                }

                module = new SmartIntegrationModule(powerShellModule.DiscoveryType);
                _smartModules[moduleName] = module;
                return module;
            }
        }
        private static string InvokeRunbookUtility(string arguments)
        {
            var process = new Process
            {
                StartInfo = new ProcessStartInfo("RunbookStudioUtil.exe", arguments)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardOutput = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                }
            };

            process.Start();

            // Standard output is read to the end before waiting for exit. If the process were
            // waited on first, it could block on a full output pipe.
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            // Only an exit code of -1 counts as failure. Any other code returns the output, which
            // is then deserialized as a command.
            if (process.ExitCode == -1)
            {
                throw new InvalidOperationException(output);
            }

            return output;
        }
    }
}
