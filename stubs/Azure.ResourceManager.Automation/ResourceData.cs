// Stand-in for the Azure.ResourceManager.Automation resource data types (AutomationAccountData,
// AutomationRunbookData, the asset data types, AutomationJobData, AutomationJobScheduleData,
// HybridRunbookWorkerGroupData): the properties Evmeto.RunbookStudio.Cloud reads, filled in by the in-process service.
using System;
using System.Collections.Generic;
using Azure.Core;
using Azure.ResourceManager.Automation.Models;
using Azure.ResourceManager.Models;

namespace Azure.ResourceManager.Automation
{
    /// <summary>
    /// Beyond the base resource fields, only CreatedOn and LastModifiedOn are kept; the SDK's
    /// account data also carries properties such as Sku, Identity and ETag, which are absent here.
    /// </summary>
    public class AutomationAccountData : TrackedResourceData
    {
        internal AutomationAccountData(ResourceIdentifier id, AzureLocation location)
            : base(id, id.Name, id.ResourceType, null, new Dictionary<string, string>(), location) { }

        public DateTimeOffset? CreatedOn { get; internal set; }
        public DateTimeOffset? LastModifiedOn { get; internal set; }
    }

    public class AutomationRunbookData : TrackedResourceData
    {
        internal AutomationRunbookData(ResourceIdentifier id, AzureLocation location)
            : base(id, id.Name, id.ResourceType, null, new Dictionary<string, string>(), location) { }

        public AutomationRunbookType? RunbookType { get; internal set; }
        public RunbookState? State { get; internal set; }
        public string Description { get; internal set; }
        public bool? IsLogVerboseEnabled { get; internal set; }
        public bool? IsLogProgressEnabled { get; internal set; }
        public int? LogActivityTrace { get; internal set; }
        public IDictionary<string, RunbookParameterDefinition> Parameters { get; } = new Dictionary<string, RunbookParameterDefinition>();
        public IList<string> OutputTypes { get; } = new List<string>();
        public AutomationRunbookDraft Draft { get; internal set; }
        public DateTimeOffset? CreatedOn { get; internal set; }
        public DateTimeOffset? LastModifiedOn { get; internal set; }
        public string LastModifiedBy { get; internal set; }
    }

    public class AutomationCertificateData : ResourceData
    {
        internal AutomationCertificateData(ResourceIdentifier id) : base(id, id.Name, id.ResourceType, null) { }

        public string ThumbprintString { get; internal set; }
        public DateTimeOffset? ExpireOn { get; internal set; }
        public bool? IsExportable { get; internal set; }
        public DateTimeOffset? CreatedOn { get; internal set; }
        public DateTimeOffset? LastModifiedOn { get; internal set; }
        public string Description { get; internal set; }
    }

    public class AutomationConnectionData : ResourceData
    {
        internal AutomationConnectionData(ResourceIdentifier id) : base(id, id.Name, id.ResourceType, null) { }

        public string ConnectionTypeName { get; internal set; }
        public IReadOnlyDictionary<string, string> FieldDefinitionValues { get; internal set; } = new Dictionary<string, string>();
        public DateTimeOffset? CreatedOn { get; internal set; }
        public DateTimeOffset? LastModifiedOn { get; internal set; }
        public string Description { get; internal set; }
    }

    public class AutomationConnectionTypeData : ResourceData
    {
        internal AutomationConnectionTypeData(ResourceIdentifier id) : base(id, id.Name, id.ResourceType, null) { }

        public bool? IsGlobal { get; internal set; }
        public IReadOnlyDictionary<string, AutomationConnectionFieldDefinition> FieldDefinitions { get; internal set; } = new Dictionary<string, AutomationConnectionFieldDefinition>();
        public DateTimeOffset? CreatedOn { get; internal set; }
        public DateTimeOffset? LastModifiedOn { get; internal set; }
    }

    public class AutomationCredentialData : ResourceData
    {
        internal AutomationCredentialData(ResourceIdentifier id) : base(id, id.Name, id.ResourceType, null) { }

        public string UserName { get; internal set; }
        public DateTimeOffset? CreatedOn { get; internal set; }
        public DateTimeOffset? LastModifiedOn { get; internal set; }
        public string Description { get; internal set; }
    }

    public class AutomationScheduleData : ResourceData
    {
        internal AutomationScheduleData(ResourceIdentifier id) : base(id, id.Name, id.ResourceType, null) { }

        public DateTimeOffset? StartOn { get; internal set; }
        public DateTimeOffset? ExpireOn { get; internal set; }
        public bool? IsEnabled { get; internal set; }
        public DateTimeOffset? NextRunOn { get; internal set; }
        public BinaryData Interval { get; internal set; }
        public AutomationScheduleFrequency? Frequency { get; internal set; }
        public AutomationAdvancedSchedule AdvancedSchedule { get; internal set; }
        public DateTimeOffset? CreatedOn { get; internal set; }
        public DateTimeOffset? LastModifiedOn { get; internal set; }
        public string Description { get; internal set; }
    }

    public class AutomationVariableData : ResourceData
    {
        internal AutomationVariableData(ResourceIdentifier id) : base(id, id.Name, id.ResourceType, null) { }

        public string Value { get; internal set; }
        public DateTimeOffset? CreatedOn { get; internal set; }
        public DateTimeOffset? LastModifiedOn { get; internal set; }
        public bool? IsEncrypted { get; internal set; }
        public string Description { get; internal set; }
    }

    public class AutomationWebhookData : ResourceData
    {
        internal AutomationWebhookData(ResourceIdentifier id) : base(id, id.Name, id.ResourceType, null) { }

        public bool? IsEnabled { get; internal set; }
        public DateTimeOffset? ExpireOn { get; internal set; }
        public IDictionary<string, string> Parameters { get; } = new Dictionary<string, string>();
        public string RunbookName { get; internal set; }
        public string RunOn { get; internal set; }
        public DateTimeOffset? CreatedOn { get; internal set; }
        public DateTimeOffset? LastModifiedOn { get; internal set; }
    }

    public class HybridRunbookWorkerGroupData : ResourceData
    {
        internal HybridRunbookWorkerGroupData(ResourceIdentifier id) : base(id, id.Name, id.ResourceType, null) { }

        public string CredentialName { get; internal set; }
    }

    public class AutomationJobScheduleData : ResourceData
    {
        internal AutomationJobScheduleData(ResourceIdentifier id) : base(id, id.Name, id.ResourceType, null) { }

        public Guid? JobScheduleId { get; internal set; }
        public string ScheduleName { get; internal set; }
        public string RunbookName { get; internal set; }
        public string RunOn { get; internal set; }
        public IDictionary<string, string> Parameters { get; } = new Dictionary<string, string>();
    }

    public class AutomationJobData : ResourceData
    {
        internal AutomationJobData(ResourceIdentifier id) : base(id, id.Name, id.ResourceType, null) { }

        public string RunbookName { get; internal set; }
        public string StartedBy { get; internal set; }
        public string RunOn { get; internal set; }
        public Guid? JobId { get; internal set; }
        public DateTimeOffset? CreatedOn { get; internal set; }
        public AutomationJobStatus? Status { get; internal set; }
        public string StatusDetails { get; internal set; }
        public DateTimeOffset? StartOn { get; internal set; }
        public DateTimeOffset? EndOn { get; internal set; }
        public string Exception { get; internal set; }
        public DateTimeOffset? LastModifiedOn { get; internal set; }
        public DateTimeOffset? LastStatusModifiedOn { get; internal set; }
        public IDictionary<string, string> Parameters { get; internal set; } = new Dictionary<string, string>();
    }
}
