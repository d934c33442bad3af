/*
 * Wraps one credential asset of an automation account for display, editing and copying, and can
 * turn it into a runbook activity that calls Get-AutomationPSCredential with the asset's name.
 * AddToRunbook builds that activity at an optional drop position and hands it to the parent
 * account view model; errors are shown through the message service. Copy checks and copies are
 * passed to the destination collection with the credential model. Saving and deleting go back to
 * the owning account.
 */
using System;
using System.Reactive;
using System.Runtime.InteropServices.ComTypes;
using System.Threading.Tasks;
using System.Windows;
using EnsureThat;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.ViewModels.SharedResources;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public class CredentialAssetViewModel : AutomationAssetViewModel, IRunbookActivityFactory
    {
        public CredentialAssetViewModel(IAutomationAccountViewModel parent, CredentialAsset credential, IMessageService messageService) : base(parent, credential, messageService)
        {
            // The credential is stored before the other argument checks, and the parent is not
            // checked here, unlike in the certificate view model.
            Credential = EnsureArg.IsNotNull(credential, nameof(credential));
            Ensure.Any.IsNotNull(messageService, nameof(messageService));

            // The command passes the nullable drop position unchanged to CreateActivity, then adds
            // the result to the parent's runbook.
            AddToRunbook = ReactiveCommand.Create<Point?>(position =>
            {
                var activity = CreateActivity(position);
                parent.AddActivityToRunbook(activity);
            });
            // Exceptions from activity creation or insertion reach the user through ShowError
            // instead of ReactiveUI's default exception handler.
            AddToRunbook.ThrownExceptions.Subscribe(messageService.ShowError);
        }

        public CredentialAsset Credential { get; }
        public ReactiveCommand<Point?, Unit> AddToRunbook { get; }

        /// <summary>
        /// The destination decides whether it can take this credential, based on the credential
        /// model and not this view model.
        /// </summary>
        public override bool CanCopy(IAutomationAssetCollection destination)
        {
            EnsureArg.IsNotNull(destination, nameof(destination));

            // The destination collection's overload for credentials makes the decision.
            return destination.CanCopy(Credential);
        }

        /// <summary>
        /// Throws for a null destination before anything is awaited, so the exception surfaces
        /// through the returned task.
        /// </summary>
        public override async Task CopyAssetAsync(IAutomationAssetCollection destination)
        {
            EnsureArg.IsNotNull(destination, nameof(destination));

            await destination.CopyAssetAsync(Credential);
        }

        /// <summary>
        /// Each call builds a new command description. Its Name parameter is bound to a constant
        /// holding this asset's name, so the runbook step fetches this credential at run time.
        /// </summary>
        public Activity CreateActivity(Point? position = null)
        {
            var activity = new CommandActivity(new CommandActivityType(GetAssetManagementCommand()))
            {
                Position = position
            };

            // The "System.String" type name matches the TypeName declared for Name in
            // GetAssetManagementCommand.
            activity.Parameters["Name"] = new ConstantValueDataSource(Name, typeof(string).FullName);

            return activity;
        }

        protected override void OnCreateOrUpdate()
        {
            // Synchronous; only the delete hook is awaited.
            AutomationAccount.CreateOrUpdateCredential(Credential);
        }

        protected override async Task OnDelete()
        {
            await AutomationAccount.DeleteAsync(Credential);
        }

        /// <summary>
        /// One default parameter set with a single required string parameter, Name; the Syntax text
        /// gives that shape in PowerShell help notation.
        /// </summary>
        private static PowerShellCommand GetAssetManagementCommand()
        {
            return new PowerShellCommand
            {
                Name = "Get-AutomationPSCredential",
                ModuleName = "Orchestrator.AssetManagement.Cmdlets",
                ParameterSets = new System.Collections.Generic.List<ParameterSet>
                {
                    new ParameterSet("Default")
                    {
                        IsDefault = true,
                        Syntax = "-Name <string> [<CommonParameters>]",
                        Parameters = new System.Collections.Generic.List<Parameter>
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
