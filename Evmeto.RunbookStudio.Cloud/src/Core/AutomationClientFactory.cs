/*
 * Creates clients for Azure Automation resources after signing in to a tenant. Connect runs an
 * interactive browser sign-in and keeps the resulting ArmClient and Tenant. Every getter
 * afterwards builds an SDK resource or collection from that client, using identifiers derived from
 * model objects, and wraps it in a local client; the collection and subscription clients also
 * receive the shared resource store. A type-keyed registry filled in the constructor lets callers
 * ask for a collection client by model type instead of by method. Connect must finish before any
 * getter, since they all read _armClient, and GetSubscriptionCollectionClient also reads Tenent.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Azure.Core;
using Azure.Identity;
using Azure.ResourceManager;
using Azure.ResourceManager.Automation;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Common.Exceptions;

namespace Evmeto.RunbookStudio.Cloud.Core
{
    /// <summary>
    /// Provides access to Azure Automation accounts in the authenticated tenant
    /// </summary>
    public sealed class AutomationClientFactory : IAutomationClientFactory
    {

        /// <summary>    
        /// The currently active directory. This is the tenant where Automation accounts are located
        /// </summary>
        public Tenant Tenent { get; private set; }

        private readonly IDisposable _cleanUp;
        
        /// <summary>
        /// Shared store handed to the collection and subscription clients, and used to find a
        /// runbook's parent account by ParentId.
        /// </summary>
        private readonly ICloudResourceStore _resourceStore;

        /// <summary>
        /// Null until Connect succeeds and replaced by each later successful Connect; resources
        /// handed out earlier stay bound to the ArmClient they were built from.
        /// </summary>
        private ArmClient _armClient;

        /// <summary>
        /// Maps a model type to the getter that builds its collection client, and is read by
        /// GetAutomationResourceCollectionClient(AutomationAccount, Type); a key holds one getter,
        /// so assigning the same type again would replace the earlier entry.
        /// </summary>
        private readonly Dictionary<Type, Func<AutomationAccount, IAutomationCollectionClient>> _clientRegistry = new Dictionary<Type, Func<AutomationAccount, IAutomationCollectionClient>>();

        public AutomationClientFactory(ICloudResourceStore cloudResourceStore)
        {
            _cleanUp = new CompositeDisposable();
            _resourceStore = EnsureThat.Ensure.Any.IsNotNull(cloudResourceStore, nameof(cloudResourceStore));

            // Ten model types are registered, each paired with the getter whose client handles
            // that type, e.g. typeof(Webhook) leads to GetAutomationWebhookCollectionClient; a
            // type not listed, such as AutomationAccount, makes the type-based lookup throw.
            _clientRegistry[typeof(CertificateAsset)] = GetAutomationCertificateCollectionClient;
            _clientRegistry[typeof(ConnectionAsset)] = GetAutomationConnectionCollectionClient;
            _clientRegistry[typeof(ConnectionTypeAsset)] = GetAutomationConnectionTypeCollectionClient;
            _clientRegistry[typeof(CredentialAsset)] = GetAutomationCredentialCollectionClient;
            _clientRegistry[typeof(HybridWorkerGroup)] = GetHybridWorkerCollectionClient;
            _clientRegistry[typeof(JobSchedule)] = GetAutomationJobScheduleCollectionClient;
            _clientRegistry[typeof(RunbookAsset)] = GetAutomationRunbookCollectionClient;
            _clientRegistry[typeof(ScheduleAsset)] = GetAutomationScheduleCollectionClient;
            _clientRegistry[typeof(VariableAsset)] = GetAutomationVariableCollectionClient;
            _clientRegistry[typeof(Webhook)] = GetAutomationWebhookCollectionClient;
        }

        /// <summary>
        /// Authenticates first and only then stores the client and the tenant, so if sign-in
        /// throws, both fields keep whatever a previous Connect set.
        /// </summary>
        public async Task Connect(Tenant tenant)
        {
            EnsureThat.Ensure.Any.IsNotNull(tenant, nameof(tenant));

            _armClient = await AuthenticateArmClient(tenant);
            Tenent = tenant;
        }

        public IAutomationAccountResourceClient GetAutomationAccountResourceClient(AutomationAccount automationAccount)
        {
            // Goes through GetAutomationAccountResource like the collection getters, so an
            // authentication failure here surfaces as CloudDisconnectedException.
            var resource = GetAutomationAccountResource(automationAccount);
            return new AutomationAccountResourceClient(resource);
        }

        public IAutomationCollectionClient<CertificateAsset> GetAutomationCertificateCollectionClient(AutomationAccount automationAccount)
        {
            // Each collection getter follows the same steps: resolve the account resource, take
            // the matching SDK collection from it, and pass the account model, that collection and
            // the store to the wrapper.
            var resource = GetAutomationAccountResource(automationAccount);
            return new AutomationCertificateCollectionClient(automationAccount, resource.GetAutomationCertificates(), _resourceStore);
        }

        public IAutomationCollectionClient<ConnectionAsset> GetAutomationConnectionCollectionClient(AutomationAccount automationAccount)
        {
            var resource = GetAutomationAccountResource(automationAccount);
            return new AutomationConnectionCollectionClient(automationAccount, resource.GetAutomationConnections(), _resourceStore);
        }

        public IAutomationCollectionClient<ConnectionTypeAsset> GetAutomationConnectionTypeCollectionClient(AutomationAccount automationAccount)
        {
            var resource = GetAutomationAccountResource(automationAccount);
            return new AutomationConnectionTypeCollectionClient(automationAccount, resource.GetAutomationConnectionTypes(), _resourceStore);
        }

        public IAutomationCollectionClient<CredentialAsset> GetAutomationCredentialCollectionClient(AutomationAccount automationAccount)
        {
            var resource = GetAutomationAccountResource(automationAccount);
            return new AutomationCredentialCollectionClient(automationAccount, resource.GetAutomationCredentials(), _resourceStore);
        }

        public IAutomationJobResourceClient GetAutomationJobResourceClient(RunbookJob job)
        {
            EnsureThat.Ensure.Any.IsNotNull(job, nameof(job));

            // Builds the job resource directly from the job's own identifier; unlike the
            // account-based getters, an AuthenticationFailedException here is not converted.
            var resource = _armClient.GetAutomationJobResource(job.GetResourceIdentifier());
            return new AutomationJobResourceClient(resource);
        }

        public IAutomationCollectionClient<JobSchedule> GetAutomationJobScheduleCollectionClient(AutomationAccount automationAccount)
        {
            var resource = GetAutomationAccountResource(automationAccount);
            return new AutomationJobScheduleCollectionClient(automationAccount, resource.GetAutomationJobSchedules(), _resourceStore);
        }

        public IAutomationCollectionClient<T> GetAutomationResourceCollectionClient<T>(AutomationAccount automationAccount)
            where T : CloudResource
        {
            // Delegates to the Type overload and casts the result; if the registered getter's
            // client does not implement IAutomationCollectionClient<T>, the cast throws
            // InvalidCastException.
            return (IAutomationCollectionClient<T>)GetAutomationResourceCollectionClient(automationAccount, typeof(T));
        }
        
        public IAutomationCollectionClient GetAutomationResourceCollectionClient(AutomationAccount automationAccount, Type type)
        {
            EnsureThat.Ensure.Any.IsNotNull(automationAccount, nameof(automationAccount));
            EnsureThat.Ensure.Any.IsNotNull(type, nameof(type));

            // Example: typeof(ScheduleAsset) finds GetAutomationScheduleCollectionClient and calls
            // it with the account, while an unregistered type falls through to the
            // ArgumentException below.
            if (_clientRegistry.TryGetValue(type, out var createClient))
            {
                return createClient(automationAccount);
            }
            else
            {
                throw new ArgumentException($"Could not find Azure client for type {type}");
            }
        }

        public IAutomationRunbookCollectionClient GetAutomationRunbookCollectionClient(AutomationAccount automationAccount)
        {
            var resource = GetAutomationAccountResource(automationAccount);
            return new AutomationRunbookCollectionClient(automationAccount, resource.GetAutomationRunbooks(), _resourceStore);
        }

        public IAutomationRunbookResourceClient GetAutomationRunbookResourceClient(RunbookAsset runbook)
        {
            // The runbook's identifier is built from its parent account, so the account is first
            // looked up in the store by ParentId; this relies on that account being present in the
            // store.
            var automationAccount = _resourceStore.FindById<AutomationAccount>(runbook.ParentId);
            var runbookId = automationAccount.GetResourceIdentifier(runbook);
            var runbookResource = _armClient.GetAutomationRunbookResource(runbookId);

            return new AutomationRunbookResourceClient(runbookResource);
        }

        public IAutomationCollectionClient<ScheduleAsset> GetAutomationScheduleCollectionClient(AutomationAccount automationAccount)
        {
            var resource = GetAutomationAccountResource(automationAccount);
            return new AutomationScheduleCollectionClient(automationAccount, resource.GetAutomationSchedules(), _resourceStore);
        }

        public IAutomationTestJobResourceClient GetAutomationTestJobResourceClient(RunbookAsset runbook)
        {
            EnsureThat.Ensure.Any.IsNotNull(runbook, nameof(runbook));

            // Same parent lookup as GetAutomationRunbookResourceClient; the test-job client is
            // built on the runbook resource, not on a job resource.
            var automationAccount = _resourceStore.FindById<AutomationAccount>(runbook.ParentId);
            var resource = _armClient.GetAutomationRunbookResource(automationAccount.GetResourceIdentifier(runbook));
            return new AutomationTestJobResourceClient(resource);
        }

        public IAutomationCollectionClient<VariableAsset> GetAutomationVariableCollectionClient(AutomationAccount automationAccount)
        {
            var resource = GetAutomationAccountResource(automationAccount);
            return new AutomationVariableCollectionClient(automationAccount, resource.GetAutomationVariables(), _resourceStore);
        }

        public IAutomationCollectionClient<Webhook> GetAutomationWebhookCollectionClient(AutomationAccount automationAccount)
        {
            var resource = GetAutomationAccountResource(automationAccount);
            return new AutomationWebhookCollectionClient(automationAccount, resource.GetAutomationWebhooks(), _resourceStore);
        }

        public IAutomationCollectionClient<HybridWorkerGroup> GetHybridWorkerCollectionClient(AutomationAccount automationAccount)
        {
            var resource = GetAutomationAccountResource(automationAccount);
            return new HybridWorkerCollectionClient(automationAccount, resource.GetHybridRunbookWorkerGroups(), _resourceStore);
        }

        public ISubscriptionCollectionClient GetSubscriptionCollectionClient()
        {
            // Combines the DirectoryId of the tenant stored by Connect with the ArmClient's
            // subscription collection.
            return new SubscriptionCollectionClient(Tenent.DirectoryId, _armClient.GetSubscriptions(), _resourceStore);
        }

        public ISubscriptionResourceClient GetSubscriptionResourceClient(Subscription subscription)
        {
            try
            {
                // Converts authentication failures to CloudDisconnectedException in the same way
                // as GetAutomationAccountResource.
                return new SubscriptionResourceClient(_armClient.GetSubscriptionResource(subscription.GetResourceIdentifier()), _resourceStore);
            }
            catch (AuthenticationFailedException ex)
            {
                throw new CloudDisconnectedException(ex.Message);
            }
        }

        public void Dispose()
        {
            _cleanUp?.Dispose();
        }

        /// <summary>
        /// Public so callers can reach the SDK resource directly, and also the shared first step of
        /// every account-based getter; only the message of the authentication failure is carried
        /// over, the original exception is not attached.
        /// </summary>
        public AutomationAccountResource GetAutomationAccountResource(AutomationAccount automationAccount)
        {
            try
            {
                var resourceId = automationAccount.GetResourceIdentifier();
                return _armClient.GetAutomationAccountResource(resourceId);
            }
            catch (AuthenticationFailedException ex)
            {
                throw new CloudDisconnectedException(ex.Message);
            }
        }

        private async static Task<ArmClient> AuthenticateArmClient(Tenant tenant)
        {
            try
            {
                // TenantId and ClientId use the "D" format (hyphenated digits without braces); a
                // null ApplicationId leaves ClientId null, and new Uri throws, uncaught here, if
                // RedirectUri is null or not a valid absolute URI.
                var credential = new InteractiveBrowserCredential(
                    new InteractiveBrowserCredentialOptions
                    {
                        TenantId = tenant.DirectoryId.ToString("D"),
                        ClientId = tenant.ApplicationId?.ToString("D"),
                        RedirectUri = new Uri(tenant.RedirectUri)
                    });

                var scope = new TokenRequestContext(new[] { "https://management.core.windows.net//.default" });
                // Requesting a token right away makes the browser sign-in happen inside Connect
                // rather than on the first resource request, so a cancelled sign-in is reported to
                // Connect's caller.
                await credential.GetTokenAsync(scope, default).ConfigureAwait(false);
                return new ArmClient(credential);
            }
            catch (AuthenticationFailedException ex) when (ex.Message.Contains("canceled"))
            {
                // Only failures whose message contains "canceled" (ordinal, case-sensitive match)
                // become CloudDisconnectedException; any other AuthenticationFailedException
                // propagates unchanged.
                throw new CloudDisconnectedException(ex.Message);
            }
        }
    }
}
