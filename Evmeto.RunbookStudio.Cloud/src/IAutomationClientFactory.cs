using System;
using System.Threading.Tasks;
using Evmeto.RunbookStudio.Cloud.Core;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Cloud
{
    /// <summary>
    /// Builds the clients for each area of the management plane. Connect takes the tenant to use,
    /// and the other members are meant to be used once a tenant is connected.
    /// </summary>
    public interface IAutomationClientFactory
    {
        /// <summary>
        /// Initiate connection to Azure Management Plane
        /// </summary>
        Task Connect(Tenant tenant);

        /// <summary>
        /// Gets the current tenant information
        /// </summary>
        Tenant Tenent { get; }

        /// <summary>
        /// Gets an <see cref="IAutomationCollectionClient{T}"/> to manage an automation account&apos;s certificates
        /// </summary>
        /// <param name="automationAccount">The parent automation account</param>
        IAutomationCollectionClient<CertificateAsset> GetAutomationCertificateCollectionClient(AutomationAccount automationAccount);

        /// <summary>
        /// Gets an <see cref="IAutomationCollectionClient{T}"/> to manage an automation account&apos;s connections
        /// </summary>
        /// <param name="automationAccount">The parent automation account</param>
        IAutomationCollectionClient<ConnectionAsset> GetAutomationConnectionCollectionClient(AutomationAccount automationAccount);

        /// <summary>
        /// Gets an <see cref="IAutomationCollectionClient{T}"/> to manage an automation account&apos;s connection types
        /// </summary>
        /// <param name="automationAccount">The parent automation account</param>
        IAutomationCollectionClient<ConnectionTypeAsset> GetAutomationConnectionTypeCollectionClient(AutomationAccount automationAccount);

        /// <summary>
        /// Gets an <see cref="IAutomationCollectionClient{T}"/> to manage an automation account&apos;s credentials
        /// </summary>
        /// <param name="automationAccount">The parent automation account</param>
        IAutomationCollectionClient<CredentialAsset> GetAutomationCredentialCollectionClient(AutomationAccount automationAccount);

        /// <summary>
        /// Gets an <see cref="IAutomationJobResourceClient"/> to manage an automation account&apos;s runbook jobs
        /// </summary>
        /// <param name="job">The job to be managed by this client</param>
        IAutomationJobResourceClient GetAutomationJobResourceClient(RunbookJob job);

        /// <summary>
        /// Gets an <see cref="IAutomationCollectionClient{T}"/> to manage an automation account&apos;s job schedules
        /// </summary>
        /// <param name="automationAccount">The parent automation account</param>
        IAutomationCollectionClient<JobSchedule> GetAutomationJobScheduleCollectionClient(AutomationAccount automationAccount);

        /// <summary>
        /// Gets an <see cref="IAutomationCollectionClient{T}"/> to manage an automation account&apos;s resources
        /// </summary>
        /// <typeparam name="T">The type of resource to fetch</typeparam>
        /// <param name="automationAccount">The parent automation account</param>
        /// <returns>An <see cref="IAutomationCollectionClient{T}"/> for the requested resource type</returns>
        IAutomationCollectionClient<T> GetAutomationResourceCollectionClient<T>(AutomationAccount automationAccount) where T : CloudResource;

        /// <summary>
        /// Gets an <see cref="IAutomationCollectionClient{T}"/> to manage an automation account&apos;s resources
        /// </summary>
        /// <param name="type">The type of resource to fetch</param>
        /// <param name="automationAccount">The parent automation account</param>
        /// <returns>An <see cref="IAutomationCollectionClient{T}"/> for the requested resource type</returns>
        IAutomationCollectionClient GetAutomationResourceCollectionClient(AutomationAccount automationAccount, Type type);

        /// <summary>
        /// Gets an <see cref="IAutomationRunbookCollectionClient"/> to manage an automation account&apos;s runbooks
        /// </summary>
        /// <param name="automationAccount">The parent automation account</param>
        IAutomationRunbookCollectionClient GetAutomationRunbookCollectionClient(AutomationAccount automationAccount);

        /// <summary>
        /// Gets an <see cref="IAutomationRunbookResourceClient"/> to manage an automation account&apos;s runbooks
        /// </summary>
        /// <param name="runbook">The parent runbook</param>
        IAutomationRunbookResourceClient GetAutomationRunbookResourceClient(RunbookAsset runbook);

        /// <summary>
        /// Gets an <see cref="IAutomationCollectionClient{T}"/> to manage an automation account&apos;s resources
        /// </summary>
        /// <param name="automationAccount">The parent automation account</param>
        IAutomationCollectionClient<ScheduleAsset> GetAutomationScheduleCollectionClient(AutomationAccount automationAccount);

        /// <summary>
        /// Gets an <see cref="IAutomationTestJobResourceClient"/> to manage an automation account&apos;s test jobs
        /// </summary>
        /// <param name="runbook">The runbook the job is for</param>
        IAutomationTestJobResourceClient GetAutomationTestJobResourceClient(RunbookAsset runbook);

        /// <summary>
        /// Gets an <see cref="IAutomationCollectionClient{T}"/> to manage an automation account&apos;s variables
        /// </summary>
        /// <param name="automationAccount">The parent automation account</param>
        IAutomationCollectionClient<VariableAsset> GetAutomationVariableCollectionClient(AutomationAccount automationAccount);

        /// <summary>
        /// Gets an <see cref="IAutomationCollectionClient{T}"/> to manage an automation account&apos;s webhooks
        /// </summary>
        /// <param name="automationAccount">The parent automation account</param>
        IAutomationCollectionClient<Webhook> GetAutomationWebhookCollectionClient(AutomationAccount automationAccount);

        /// <summary>
        /// Gets an <see cref="IAutomationCollectionClient{T}"/> to manage an automation account&apos;s hybrid worker groups
        /// </summary>
        /// <param name="automationAccount">The parent automation account</param>
        IAutomationCollectionClient<HybridWorkerGroup> GetHybridWorkerCollectionClient(AutomationAccount automationAccount);

        /// <summary>
        /// Gets an <see cref="ISubscriptionCollectionClient"/> to manage and query subscriptions
        /// </summary>
        ISubscriptionCollectionClient GetSubscriptionCollectionClient();

        /// <summary>
        /// Gets an <see cref="ISubscriptionResourceClient"/> to manage and query subscription resources
        /// </summary>
        /// <param name="subscription">The subscription to be managed by this client</param>
        ISubscriptionResourceClient GetSubscriptionResourceClient(Subscription subscription);

        /// <summary>
        /// Gets an <see cref="IAutomationAccountResourceClient"/> to manage an automation account
        /// </summary>
        /// <param name="automationAccount">The automation account to be managed by this client</param>
        IAutomationAccountResourceClient GetAutomationAccountResourceClient(AutomationAccount automationAccount);
    }
}
