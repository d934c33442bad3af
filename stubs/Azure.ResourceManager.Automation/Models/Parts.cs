// Stand-in for the Azure.ResourceManager.Automation.Models parts that Evmeto.RunbookStudio.Cloud reads or builds: advanced
// schedules, association properties, connection field and runbook parameter definitions, runbook drafts,
// job streams and runbook test jobs.
using System;
using System.Collections.Generic;

namespace Azure.ResourceManager.Automation.Models
{
    public class AutomationAdvancedSchedule
    {
        public IList<string> WeekDays { get; } = new List<string>();
        public IList<int> MonthDays { get; } = new List<int>();
        public IList<AutomationAdvancedScheduleMonthlyOccurrence> MonthlyOccurrences { get; } = new List<AutomationAdvancedScheduleMonthlyOccurrence>();
    }

    public class AutomationAdvancedScheduleMonthlyOccurrence
    {
        public int? Occurrence { get; set; }
        public AutomationDayOfWeek? Day { get; set; }
    }

    public class ConnectionTypeAssociationProperty
    {
        public string Name { get; set; }
    }

    public class ScheduleAssociationProperty
    {
        public string Name { get; set; }
    }

    public class RunbookAssociationProperty
    {
        public string Name { get; set; }
    }

    public class AutomationConnectionFieldDefinition
    {
        internal AutomationConnectionFieldDefinition(string fieldDefinitionType) { FieldDefinitionType = fieldDefinitionType; }
        public bool? IsEncrypted { get; internal set; }
        public bool? IsOptional { get; internal set; }
        public string FieldDefinitionType { get; internal set; }
    }

    public class RunbookParameterDefinition
    {
        public string RunbookParameterType { get; internal set; }
        public bool? IsMandatory { get; internal set; }
        public string DefaultValue { get; internal set; }
    }

    public class AutomationRunbookDraft
    {
        public bool? IsInEditMode { get; internal set; }
        public DateTimeOffset? CreatedOn { get; internal set; }
        public DateTimeOffset? LastModifiedOn { get; internal set; }
        public IDictionary<string, RunbookParameterDefinition> Parameters { get; } = new Dictionary<string, RunbookParameterDefinition>();
        public IList<string> OutputTypes { get; } = new List<string>();
    }

    public class AutomationJobStream
    {
        internal AutomationJobStream() { }
        public string JobStreamId { get; internal set; }
        public DateTimeOffset? Time { get; internal set; }
        public AutomationJobStreamType? StreamType { get; internal set; }
        public string StreamText { get; internal set; }
        public string Summary { get; internal set; }
    }

    public class RunbookTestJob
    {
        internal RunbookTestJob() { }
        public DateTimeOffset? CreatedOn { get; internal set; }
        public string Status { get; internal set; }
        public string StatusDetails { get; internal set; }
        public DateTimeOffset? StartOn { get; internal set; }
        public string Exception { get; internal set; }
        public DateTimeOffset? LastModifiedOn { get; internal set; }
        public DateTimeOffset? LastStatusModifiedOn { get; internal set; }
        /// <summary>
        /// Parameters has no initializer, unlike the other collections in this file, so a
        /// RunbookTestJob built without setting it holds null; the SDK's models start their
        /// collections empty.
        /// </summary>
        public IDictionary<string, string> Parameters { get; internal set; }
    }
}
