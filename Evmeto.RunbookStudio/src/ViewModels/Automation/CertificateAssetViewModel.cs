/*
 * Wraps one certificate asset of an automation account for display and editing, and can turn it
 * into a runbook activity that calls Get-AutomationCertificate with the asset's name. The
 * constructor checks its arguments, formats the expiry time in local time, and builds the
 * AddToRunbook command. That command creates the activity at an optional drop position and hands
 * it to the parent account view model. Saving and deleting go back to the owning account through
 * the base class hooks.
 */
using System;
using System.Globalization;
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
    public class CertificateAssetViewModel : AutomationAssetViewModel, IRunbookActivityFactory
    {
        public CertificateAssetViewModel(IAutomationAccountViewModel parent, CertificateAsset certificate, IMessageService messageService) : base(parent, certificate, messageService)
        {
            Ensure.Any.IsNotNull(parent, nameof(parent));
            Ensure.Any.IsNotNull(messageService, nameof(messageService));

            // EnsureArg.IsNotNull returns its argument, so the check and the assignment are one
            // step, and a null certificate throws before the property is set.
            Certificate = EnsureArg.IsNotNull(certificate, nameof(certificate));

            // Stays null when the certificate has no expiry time. Otherwise it is converted to
            // local time and formatted with the invariant culture's "G" pattern, which gives
            // month/day/year followed by 24-hour time with seconds, whatever the user's locale.
            ExpiryTime = certificate.ExpiryTime
                ?.ToLocalTime()
                .ToString("G", CultureInfo.InvariantCulture);

            // The position is nullable so the command can run without a drop point, and it is
            // passed through unchanged to CreateActivity.
            AddToRunbook = ReactiveCommand.Create<Point?>(position =>
            {
                var activity = CreateActivity(position);
                parent.AddActivityToRunbook(activity);
            });
            // A failure in CreateActivity or in the parent's AddActivityToRunbook is shown to the
            // user through ShowError, rather than reaching ReactiveUI's default exception handler.
            AddToRunbook.ThrownExceptions.Subscribe(messageService.ShowError);
        }

        public CertificateAsset Certificate { get; }
        public ReactiveCommand<Point?, Unit> AddToRunbook { get; }
        public string ExpiryTime { get; }

        /// <summary>
        /// Builds a fresh command description on each call and binds its single parameter, Name, to
        /// a constant holding this asset's name, so the generated step looks up this certificate
        /// when the runbook runs.
        /// </summary>
        public Activity CreateActivity(Point? position = null)
        {
            var activity = new CommandActivity(new CommandActivityType(GetAutomationAssetCommand()))
            {
                Position = position
            };

            // The type name "System.String" matches the TypeName declared for Name in the command
            // description.
            activity.Parameters["Name"] = new ConstantValueDataSource(Name, typeof(string).FullName);

            return activity;
        }

        protected override void OnCreateOrUpdate()
        {
            // Unlike OnDelete, this hook is synchronous.
            AutomationAccount.CreateOrUpdateCertificate(Certificate);
        }

        protected override async Task OnDelete()
        {
            await AutomationAccount.DeleteAsync(Certificate);
        }

        /// <summary>
        /// Describes the cmdlet with one default parameter set whose only parameter, Name, is
        /// required and typed as string; Syntax gives the same shape in PowerShell help notation.
        /// </summary>
        private static PowerShellCommand GetAutomationAssetCommand()
        {
            return new PowerShellCommand
            {
                Name = "Get-AutomationCertificate",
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
