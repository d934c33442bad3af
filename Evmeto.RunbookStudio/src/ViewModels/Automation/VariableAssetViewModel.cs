/*
 * Presents one automation variable. The constructor derives a display value and data type from the
 * variable's JSON-encoded value and creates two commands that insert Get-AutomationVariable or
 * Set-AutomationVariable activities into a runbook through the parent account view model. Both
 * activities are built from static PowerShellCommand definitions that are created anew on each
 * call, with the Name parameter pre-bound to this asset's name. Copy goes to the destination
 * collection, and delete and create-or-update go to the account, each with the Variable model.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.ViewModels.SharedResources;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public sealed class VariableAssetViewModel : AutomationAssetViewModel, IRunbookActivityFactory
    {
        public VariableAssetViewModel(IAutomationAccountViewModel parent, VariableAsset variable, IMessageService messageService)
            : base(parent, variable, messageService)
        {
            // Variable is validated first because FormatValue and FormatType below use it, and
            // FormatType has no null guard of its own.
            Variable = EnsureArg.IsNotNull(variable, nameof(variable));
            Value = FormatValue(variable);
            DataType = FormatType(variable);

            // The drop position from the UI becomes the activity's Position; the set-variable
            // command below takes no position. Errors from either command go to ShowError.
            AddToRunbook = ReactiveCommand.Create<Point?>(position =>
            {
                Activity activity = CreateActivity(position);
                parent.AddActivityToRunbook(activity);
            });
            AddToRunbook.ThrownExceptions.Subscribe(ShowError);

            AddSetVariableToRunbook = ReactiveCommand.Create(() =>
            {
                Activity activity = CreateSetVariableActivity();
                parent.AddActivityToRunbook(activity);
            });
            AddSetVariableToRunbook.ThrownExceptions.Subscribe(ShowError);
        }

        public VariableAsset Variable { get; }

        public ReactiveCommand<Unit, Unit> AddSetVariableToRunbook { get; }

        public ReactiveCommand<Point?, Unit> AddToRunbook { get; }

        public string DataType { get; }

        public string Value { get; }

        protected override void OnCreateOrUpdate()
        {
            AutomationAccount.CreateOrUpdateVariable(Variable);
        }

        protected override async Task OnDelete()
        {
            await AutomationAccount.DeleteAsync(Variable);
        }

        private static string FormatValue(VariableAsset variable)
        {
            // Encrypted variables always show a fixed mask, so their stored value is never parsed
            // for display.
            if (variable?.IsEncrypted == true)
                return "**********";

            // Because of the null-conditional access, a null variable, a null Value and a value
            // whose parse yields null all display as "$null".
            object value = variable?.Value?.FromJsonString();

            if (value == null)
                return "$null";

            // Dates are rendered through ToStringUtc; every other value uses its own ToString.
            if (value is DateTime date)
                return date.ToStringUtc();

            return value.ToString();
        }

        private static string FormatType(VariableAsset variable)
        {
            // Checks run in order: encrypted, then missing value, then the runtime type of the
            // parsed value. A null or empty string is reported as "Not specified" without being
            // parsed.
            if (variable.IsEncrypted)
                return "Unknown (encrypted)";

            if (string.IsNullOrEmpty(variable.Value))
                return "Not specified";

            object value = variable.Value.FromJsonString();

            if (value is string)
                return "String";

            // Both long and int map to Integer; any type not listed here, such as double, falls
            // through to "Unknown".
            if (value is long || value is int)
                return "Integer";

            if (value is DateTime)
                return "DateTime";

            if (value is bool)
                return "Boolean";

            return "Unknown";
        }

        /// <summary>
        /// Checks if the variable can be copied to another account
        /// </summary>
        /// <param name="destination">Target destination</param>
        /// <returns></returns>
        public override bool CanCopy(IAutomationAssetCollection destination)
        {
            EnsureArg.IsNotNull(destination, nameof(destination));
            // The destination alone decides; there is no state check, unlike for runbooks.
            return destination.CanCopy(Variable);
        }

        /// <summary>
        /// Copies a variable to another account
        /// </summary>
        /// <param name="destination"></param>
        /// <returns></returns>
        public override async Task CopyAssetAsync(IAutomationAssetCollection destination)
        {
            EnsureArg.IsNotNull(destination, nameof(destination));
            await destination.CopyAssetAsync(Variable);
        }

        /// <summary>
        /// Creates an instantiation of a Get-AutomationVariable command using the variable
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public Activity CreateActivity(Point? position = null)
        {
            // A new command definition is built for each activity, so activities never share one
            // PowerShellCommand instance.
            CommandActivityType type = new CommandActivityType(GetGetCommand());

            var activity = new CommandActivity(type, null)
            {
                Position = position
            };

            // Name is bound to a constant string data source that holds this asset's name, so the
            // inserted activity targets this specific variable.
            activity.Parameters["Name"] = new ConstantValueDataSource(Name, typeof(string).FullName);

            return activity;
        }

        private Activity CreateSetVariableActivity()
        {
            CommandActivityType type = new CommandActivityType(GetSetCommand());

            // No Position is set here, and only Name is pre-filled; the Value parameter stays
            // unassigned on the activity.
            var activity = new CommandActivity(type, null);
            activity.Parameters["Name"] = new ConstantValueDataSource(Name, typeof(string).FullName);

            return activity;
        }

        /// <summary>
        /// Gets a command definition for the "Get-AutomationVariable" command
        /// </summary>
        /// <returns></returns>
        private static PowerShellCommand GetGetCommand()
        {
            // The single parameter set is marked as default and declares Name as a required
            // string; Syntax holds the usage line for that set.
            return new PowerShellCommand
            {
                Name = "Get-AutomationVariable",
                ModuleName = "Orchestrator.AssetManagement.Cmdlets",
                ParameterSets = new List<ParameterSet>
                {
                    new ParameterSet("Default")
                    {
                        IsDefault = true,
                        Syntax = "-Name <string> [<CommonParameters>]",
                        Parameters = new List<Parameter>
                        {
                            new Parameter("Name", null)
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
        /// Gets a command definition for the "Set-AutomationVariable" command
        /// </summary>
        /// <returns></returns>
        private static PowerShellCommand GetSetCommand()
        {
            // Declares Name as a required string and Value as a required object, both in one
            // default parameter set.
            return new PowerShellCommand
            {
                Name = "Set-AutomationVariable",
                ModuleName = "Orchestrator.AssetManagement.Cmdlets",
                ParameterSets = new List<ParameterSet>
                {
                    new ParameterSet("Name")
                    {
                        IsDefault = true,
                        Syntax = "-Name <string> -Value <string> [<CommonParameters>]",
                        Parameters = new List<Parameter>
                        {
                            new Parameter("Name", null)
                            {
                                IsRequired = true,
                                TypeName = typeof(string).FullName
                            },
                            new Parameter("Value", null)
                            {
                                IsRequired = true,
                                TypeName = typeof(object).FullName
                            }
                        }
                    }
                }
            };
        }
    }
}
