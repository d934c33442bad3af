/*
 * Wraps one connection asset so it can be copied to another asset collection, saved or deleted
 * through its owning account, and added to a runbook as an activity. AddToRunbook builds a
 * CommandActivity that calls Get-AutomationConnection with this asset's Name as a constant
 * parameter. It then passes that activity to the parent account view model. Exceptions thrown by
 * the command are sent to the message service.
 */
using EnsureThat;
using Evmeto.RunbookStudio.Common.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.ViewModels.SharedResources;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public class ConnectionAssetViewModel : AutomationAssetViewModel, IRunbookActivityFactory
    {
        public ConnectionAssetViewModel(IAutomationAccountViewModel parent,
                                        ConnectionAsset connection,
                                        IMessageService messageService)
            : base(parent, connection, messageService)
        {
            Connection = Ensure.Any.IsNotNull(connection, nameof(connection));
            Ensure.Any.IsNotNull(messageService, nameof(messageService));
            // This is read once from the model, so later changes to connection.ConnectionType are
            // not reflected in this get-only property.
            ConnectionType = connection.ConnectionType;
            AddToRunbook = ReactiveCommand.Create<Point?>(position =>
            {
                var activity = CreateActivity(position);
                parent.AddActivityToRunbook(activity);
            });

            // Failures raised while building or adding the activity are shown to the user through
            // the message service instead of staying unobserved on the command.
            AddToRunbook.ThrownExceptions.Subscribe(messageService.ShowError);
        }

        public ConnectionAsset Connection { get; }

        public ReactiveCommand<Point?, Unit> AddToRunbook { get; }

        public string ConnectionType { get; }

        public override bool CanCopy(IAutomationAssetCollection destination)
        {
            Ensure.Any.IsNotNull(destination, nameof(destination));
            // Copying into the same account that holds this asset is refused outright (a reference
            // comparison); for any other collection, the destination decides whether it accepts
            // the connection.
            return destination != AutomationAccount && destination.CanCopy(Connection);
        }

        public override async Task CopyAssetAsync(IAutomationAssetCollection destination)
        {
            Ensure.That(destination, nameof(destination)).IsNotNull();
            await destination.CopyAssetAsync(Connection);
        }

        public Activity CreateActivity(Point? position = null)
        {
            // A new cmdlet description is built on every call, so activities never share a command
            // definition object.
            var commandActivity = new CommandActivity(new CommandActivityType(GetAutomationAssetCommand()))
            {
                Position = position,
            };

            // The key "Name" must match the required parameter declared in
            // GetAutomationAssetCommand; the value is this asset's display name, stored as a
            // constant string.
            commandActivity.Parameters["Name"] = new ConstantValueDataSource(Name, typeof(string).FullName);
            return commandActivity;
        }

        protected override void OnCreateOrUpdate()
        {
            AutomationAccount.CreateOrUpdateConnection(Connection);
        }

        protected override async Task OnDelete()
        {
            await AutomationAccount.DeleteAsync(Connection);
        }

        /// <summary>
        /// The cmdlet description is built by hand: one default parameter set whose only parameter,
        /// Name, is a required string.
        /// </summary>
        private static PowerShellCommand GetAutomationAssetCommand()
        {
            return new PowerShellCommand
            {
                Name = "Get-AutomationConnection",
                ModuleName = "Orchestrator.AssetManagement.Cmdlets",
                ParameterSets = new List<ParameterSet>
                {
                    new ParameterSet("Default")
                    {
                        IsDefault = true,
                        Syntax = "-Name <string> [<CommonParameters>]",
                        Parameters = new List<Parameter>
                        {
                            new Parameter("Name")
                            {
                                IsRequired = true,
                                TypeName = typeof(string).FullName
                            }
                        }
                    }
                }
            };
        }
    }
}
