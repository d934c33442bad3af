// Stand-in for the Azure.ResourceManager.Automation.Models request bodies that Evmeto.RunbookStudio.Cloud builds: the
// CreateOrUpdateContent and Patch types of each automation resource, and the job and test job contents.
using System;
using System.Collections.Generic;

namespace Azure.ResourceManager.Automation.Models
{
    public class AutomationCertificateCreateOrUpdateContent
    {
        /// <summary>
        /// This stub stores its arguments with no checks, unlike the library, whose constructors
        /// throw ArgumentNullException on a null required argument; the same holds for every
        /// constructor in this file.
        /// </summary>
        public AutomationCertificateCreateOrUpdateContent(string name, string base64Value) { Name = name; Base64Value = base64Value; }
        /// <summary>
        /// Internal here, so callers outside the assembly cannot read it, unlike the library, where
        /// the name given to the constructor is a public read-only property.
        /// </summary>
        internal string Name { get; }
        public string Base64Value { get; }
        public string Description { get; set; }
        public string ThumbprintString { get; set; }
        public bool? IsExportable { get; set; }
    }

    public class AutomationCertificatePatch
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class AutomationConnectionCreateOrUpdateContent
    {
        public AutomationConnectionCreateOrUpdateContent(string name, ConnectionTypeAssociationProperty connectionType) { Name = name; ConnectionType = connectionType; }
        internal string Name { get; }
        public ConnectionTypeAssociationProperty ConnectionType { get; }
        public string Description { get; set; }
        public IDictionary<string, string> FieldDefinitionValues { get; } = new Dictionary<string, string>();
    }

    public class AutomationConnectionPatch
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public IDictionary<string, string> FieldDefinitionValues { get; } = new Dictionary<string, string>();
    }

    public class AutomationCredentialCreateOrUpdateContent
    {
        public AutomationCredentialCreateOrUpdateContent(string name, string userName, string password) { Name = name; UserName = userName; Password = password; }
        internal string Name { get; }
        public string UserName { get; }
        public string Password { get; }
        public string Description { get; set; }
    }

    public class AutomationCredentialPatch
    {
        public string Name { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Description { get; set; }
    }

    public class AutomationJobScheduleCreateOrUpdateContent
    {
        public AutomationJobScheduleCreateOrUpdateContent(ScheduleAssociationProperty schedule, RunbookAssociationProperty runbook) { Schedule = schedule; Runbook = runbook; }
        public ScheduleAssociationProperty Schedule { get; }
        public RunbookAssociationProperty Runbook { get; }
        public string RunOn { get; set; }
        public IDictionary<string, string> Parameters { get; } = new Dictionary<string, string>();
    }

    public class AutomationRunbookCreateOrUpdateContent
    {
        public AutomationRunbookCreateOrUpdateContent(AutomationRunbookType runbookType) { RunbookType = runbookType; }
        public AutomationRunbookType RunbookType { get; }
        public string Name { get; set; }
        public string Location { get; set; }
        public string Description { get; set; }
        public bool? IsLogVerboseEnabled { get; set; }
        public bool? IsLogProgressEnabled { get; set; }
        public int? LogActivityTrace { get; set; }
        public AutomationRunbookDraft Draft { get; set; }
        public IDictionary<string, string> Tags { get; } = new Dictionary<string, string>();
    }

    public class AutomationRunbookPatch
    {
        public string Name { get; set; }
        public string Location { get; set; }
        public string Description { get; set; }
        public bool? IsLogVerboseEnabled { get; set; }
        public bool? IsLogProgressEnabled { get; set; }
        public int? LogActivityTrace { get; set; }
        public IDictionary<string, string> Tags { get; } = new Dictionary<string, string>();
    }

    public class AutomationScheduleCreateOrUpdateContent
    {
        public AutomationScheduleCreateOrUpdateContent(string name, DateTimeOffset startOn, AutomationScheduleFrequency frequency) { Name = name; StartOn = startOn; Frequency = frequency; }
        internal string Name { get; }
        public DateTimeOffset StartOn { get; }
        public AutomationScheduleFrequency Frequency { get; }
        public string Description { get; set; }
        public DateTimeOffset? ExpireOn { get; set; }
        public BinaryData Interval { get; set; }
        public string TimeZone { get; set; }
        public AutomationAdvancedSchedule AdvancedSchedule { get; set; }
    }

    public class AutomationSchedulePatch
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public bool? IsEnabled { get; set; }
    }

    public class AutomationVariableCreateOrUpdateContent
    {
        public AutomationVariableCreateOrUpdateContent(string name) { Name = name; }
        internal string Name { get; }
        public string Value { get; set; }
        public string Description { get; set; }
        public bool? IsEncrypted { get; set; }
    }

    public class AutomationVariablePatch
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Description { get; set; }
    }

    public class AutomationWebhookCreateOrUpdateContent
    {
        public AutomationWebhookCreateOrUpdateContent(string name) { Name = name; }
        internal string Name { get; }
        public bool? IsEnabled { get; set; }
        public Uri Uri { get; set; }
        public DateTimeOffset? ExpireOn { get; set; }
        public IDictionary<string, string> Parameters { get; } = new Dictionary<string, string>();
        public string RunbookName { get; set; }
        public string RunOn { get; set; }
    }

    public class AutomationWebhookPatch
    {
        public string Name { get; set; }
        public bool? IsEnabled { get; set; }
        public string RunOn { get; set; }
        public IDictionary<string, string> Parameters { get; } = new Dictionary<string, string>();
        public string Description { get; set; }
    }

    public class AutomationJobCreateOrUpdateContent
    {
        public string RunbookName { get; set; }
        public IDictionary<string, string> Parameters { get; } = new Dictionary<string, string>();
        public string RunOn { get; set; }
    }

    public class RunbookTestJobCreateContent
    {
        public IDictionary<string, string> Parameters { get; } = new Dictionary<string, string>();
        public string RunOn { get; set; }
    }
}
