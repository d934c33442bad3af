/*
 * Defines one automation account in the resource tree. It joins an asset collection and tree-node
 * behaviour with operations on the account's assets. Asset lists come as DynamicData change-set
 * streams keyed by Guid, so observers receive individual additions, updates and removals rather
 * than whole lists. Most operations take the asset they act on as an argument. Account-wide ones
 * such as UpdateLicenseKeysAsync take none.
 */
using DynamicData;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.ViewModels.SharedResources;
using System;
using System.Threading.Tasks;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public interface IAutomationAccountViewModel : IAutomationAssetCollection, IResourceViewModel
    {
        AutomationAccount AutomationAccount { get; }
        bool IsActive { get; set; }
        bool IsConnected { get; }
        Models.Subscription Subscription { get; }

        void AddActivityToRunbook(Activity activity);

        IObservable<IChangeSet<ConnectionAsset, Guid>> ConnectConnections();

        IObservable<IChangeSet<CredentialAsset, Guid>> ConnectCredentials();

        IObservable<IChangeSet<RunbookAsset, Guid>> ConnectRunbooks();

        IObservable<IChangeSet<ScheduleAsset, Guid>> ConnectSchedules();

        IObservable<IChangeSet<VariableAsset, Guid>> ConnectVariables();

        /// <summary>
        /// Job schedules and webhooks are streamed per runbook, so each call needs the RunbookAsset
        /// whose items are wanted.
        /// </summary>
        IObservable<IChangeSet<JobSchedule, Guid>> ConnectJobSchedules(RunbookAsset runbook);

        IObservable<IChangeSet<Webhook, Guid>> ConnectWebhooks(RunbookAsset runbook);

        /// <summary>
        /// The asset argument is optional and defaults to null, so callers may omit it. The four
        /// create-or-update methods below share this shape, and CreateOrUpdateJobSchedule makes
        /// only its second argument optional.
        /// </summary>
        void CreateOrUpdateCertificate(CertificateAsset certificateAsset = null);

        void CreateOrUpdateCredential(CredentialAsset credentialAsset = null);

        void CreateOrUpdateConnection(ConnectionAsset connectionAsset = null);

        void CreateOrUpdateSchedule(ScheduleAsset scheduleAsset = null);

        void CreateOrUpdateVariable(VariableAsset variableAsset = null);

        Task AddWebhookAsync(RunbookAsset runbook);

        /// <summary>
        /// DeleteAsync is overloaded on eight asset types and is chosen by the argument's static
        /// type. A bare null argument is ambiguous and does not compile without a cast.
        /// </summary>
        Task DeleteAsync(CertificateAsset certificate);

        Task DeleteAsync(ConnectionAsset connection);

        Task DeleteAsync(CredentialAsset credential);

        Task DeleteAsync(JobSchedule jobSchedule);

        Task DeleteAsync(RunbookAsset runbook);

        Task DeleteAsync(VariableAsset variable);

        Task DeleteAsync(ScheduleAsset schedule);

        Task DeleteAsync(Webhook webhook);

        ScheduleAsset LookupScheduleByName(string scheduleName);

        IObservable<IChangeSet<CertificateAsset, Guid>> ConnectCertificates();

        Task OpenRunbookDraftAsync(RunbookAsset runbook);

        Task PublishRunbookAsync(RunbookAsset runbook);

        Task OpenRunbookAsync(RunbookAsset runbook);

        Task UploadAssetAsync(CloudResource asset);

        Task DownloadAssetAsync(CloudResource asset);

        void CreateOrUpdateJobSchedule(RunbookAsset runbook, JobSchedule jobSchedule = null);

        Task UpdateLicenseKeysAsync();

        /// <summary>
        /// T picks the asset kind at the call site, limited to CloudResource subtypes.
        /// LookupScheduleByName is a fixed-type form for schedules.
        /// </summary>
        T FindAssetByName<T>(string name) where T : CloudResource;

        /// <summary>
        /// isEnabled defaults to true, so passing only the schedule asks for enabling; pass false
        /// to ask for disabling.
        /// </summary>
        Task EnableScheduleAsync(ScheduleAsset scheduleAsset, bool isEnabled = true);

        /// <summary>
        /// Generic counterpart of the typed Connect methods, constrained to CloudResource and keyed
        /// by Guid like them.
        /// </summary>
        IObservable<IChangeSet<TAsset, Guid>> ConnectAssets<TAsset>() where TAsset : CloudResource;

        void UpdateWebhook(RunbookAsset runbook, Webhook webhook);

        void StartRunbookJob(RunbookAsset runbook);

        void StartRunbookTestJob(RunbookAsset runbook);
    }
}
