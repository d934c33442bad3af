/*
 * Lists the certificate assets of one automation account under the heading "Certificates", leaving
 * the item handling to the generic collection base. It also exposes a Create command that asks the
 * parent account view model to create or update a certificate without passing an existing one.
 */
using System.Reactive;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.ViewModels.SharedResources;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public class CertificateAssetsViewModel : AutomationAssetCollectionViewModel<CertificateAsset>
    {
        public CertificateAssetsViewModel(IAutomationAccountViewModel parent, IMessageService messageService, IViewModelFactory viewModelFactory) : base("Certificates", parent, messageService, viewModelFactory)
        {
            Create = ReactiveCommand.Create(() => parent.CreateOrUpdateCertificate());
        }

        public ReactiveCommand<Unit, Unit> Create { get; }
    }
}
