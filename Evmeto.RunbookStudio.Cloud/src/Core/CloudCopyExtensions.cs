/*
 * Translates Azure Automation SDK models and enum-like values into the application's local models,
 * each as an extension method on the cloud type. The scalar converters treat unrecognised input
 * differently. Runbook type, runbook state and day of week throw CloudOperationException,
 * provisioning state and job status return null, and job stream type falls back to Output. The job
 * and job stream converters build local objects field by field, call the scalar converters for
 * nested values and substitute defaults where a cloud value is absent. The draft and published
 * checks share one rule, so a runbook in Edit state counts as both.
 */
using System;
using Azure.ResourceManager.Automation;
using Azure.ResourceManager.Automation.Models;
using EnsureThat;
using Evmeto.RunbookStudio.Models;
using JobProvisioningState = Evmeto.RunbookStudio.Models.JobProvisioningState;
using RunbookState = Evmeto.RunbookStudio.Models.RunbookState;
using RunbookTestJob = Evmeto.RunbookStudio.Models.RunbookTestJob;

namespace Evmeto.RunbookStudio.Cloud.Core
{
    /// <summary>
    /// Extension methods for copying values between automation and local models.
    /// </summary>
    public static class CloudCopyExtensions
    {
        /// <summary>
        /// Converts automation runbook type to local runbook type.
        /// </summary>
        public static RunbookType ConvertToLocal(this AutomationRunbookType source)
        {
            // Each branch compares against one known SDK member; a value matching none of them
            // falls through to the text check below.
            if (source == AutomationRunbookType.Graph) return RunbookType.Graph;
            if (source == AutomationRunbookType.Script) return RunbookType.Script;
            if (source == AutomationRunbookType.PowerShell) return RunbookType.PowerShell;
            if (source == AutomationRunbookType.PowerShellWorkflow) return RunbookType.PowerShellWorkflow;
            if (source == AutomationRunbookType.GraphPowerShell) return RunbookType.GraphPowerShell;
            if (source == AutomationRunbookType.GraphPowerShellWorkflow) return RunbookType.GraphPowerShellWorkflow;
            if (source == AutomationRunbookType.Python2) return RunbookType.Python2;
            if (source == AutomationRunbookType.Python3) return RunbookType.Python3;
            // This value is matched on its text rather than on a member, with an ordinal
            // comparison that ignores case, so a source whose text is "powershell7" or
            // "PowerShell7" maps to PowerShell7.
            if ("PowerShell7".Equals(source.ToString(), System.StringComparison.OrdinalIgnoreCase)) return RunbookType.PowerShell7;
            throw new CloudOperationException($"Automation runbook type '{source}' is not supported.");
        }

        /// <summary>
        /// Converts automation job provisioning state to local job provisioning state.
        /// </summary>
        public static JobProvisioningState? ConverToLocal(this Azure.ResourceManager.Automation.Models.JobProvisioningState source)
        {
            if (Azure.ResourceManager.Automation.Models.JobProvisioningState.Failed == source)
                return JobProvisioningState.Failed;
            if (Azure.ResourceManager.Automation.Models.JobProvisioningState.Suspended == source)
                return JobProvisioningState.Suspended;
            if (Azure.ResourceManager.Automation.Models.JobProvisioningState.Processing == source)
                return JobProvisioningState.Processing;
            if (Azure.ResourceManager.Automation.Models.JobProvisioningState.Succeeded == source)
                return JobProvisioningState.Succeeded;

            // For the nullable return type, default is null, so any provisioning state other than
            // the four above yields null rather than an exception, and callers must handle the
            // missing value.
            return default;
        }

        /// <summary>
        /// Converts cloud schedule day of week to local day of week.
        /// </summary>
        public static DayOfWeek ConvertToLocal(this AutomationDayOfWeek? source)
        {
            // These comparisons use lifted equality on the nullable source, so null matches none
            // of the seven days and is handled after them.
            if (source == AutomationDayOfWeek.Sunday) return DayOfWeek.Sunday;
            if (source == AutomationDayOfWeek.Monday) return DayOfWeek.Monday;
            if (source == AutomationDayOfWeek.Tuesday) return DayOfWeek.Tuesday;
            if (source == AutomationDayOfWeek.Wednesday) return DayOfWeek.Wednesday;
            if (source == AutomationDayOfWeek.Thursday) return DayOfWeek.Thursday;
            if (source == AutomationDayOfWeek.Friday) return DayOfWeek.Friday;
            if (source == AutomationDayOfWeek.Saturday) return DayOfWeek.Saturday;

            // Null and unknown values both throw, but with different messages so the two causes
            // can be told apart.
            if (source == null)
                throw new CloudOperationException($"Automation schedule day of week is undefined.");

            throw new CloudOperationException($"Automation day of week '{source}' is not supported.");
        }

        /// <summary>
        /// Converts cloud runbook state to local runbook state.
        /// </summary>
        public static RunbookState ConvertToLocal(this Azure.ResourceManager.Automation.Models.RunbookState source)
        {
            // Only New, Edit and Published are mapped; any other cloud state throws rather than
            // producing a local state.
            if (source == Azure.ResourceManager.Automation.Models.RunbookState.New) return RunbookState.New;
            if (source == Azure.ResourceManager.Automation.Models.RunbookState.Edit) return RunbookState.Edit;
            if (source == Azure.ResourceManager.Automation.Models.RunbookState.Published) return  RunbookState.Published;

            throw new CloudOperationException($"Automation runbook state '{source}' is not supported.");
        }

        /// <summary>
        /// Converts cloud job status to local job status.
        /// </summary>
        public static JobStatus? ConvertToLocalCopy(this Azure.ResourceManager.Automation.Models.AutomationJobStatus source)
        {
            // Each of the thirteen branches matches a distinct member, so their order does not
            // change the result.
            if (Azure.ResourceManager.Automation.Models.AutomationJobStatus.Activating == source)
                return JobStatus.Activating;
            if (Azure.ResourceManager.Automation.Models.AutomationJobStatus.Blocked == source)
                return JobStatus.Blocked;
            if (Azure.ResourceManager.Automation.Models.AutomationJobStatus.Completed == source)
                return JobStatus.Completed;
            if (Azure.ResourceManager.Automation.Models.AutomationJobStatus.Disconnected == source)
                return JobStatus.Disconnected;
            if (Azure.ResourceManager.Automation.Models.AutomationJobStatus.Failed == source)
                return JobStatus.Failed;
            if (Azure.ResourceManager.Automation.Models.AutomationJobStatus.New == source)
                return JobStatus.New;
            if (Azure.ResourceManager.Automation.Models.AutomationJobStatus.Removing == source)
                return JobStatus.Removing;
            if (Azure.ResourceManager.Automation.Models.AutomationJobStatus.Resuming == source)
                return JobStatus.Resuming;
            if (Azure.ResourceManager.Automation.Models.AutomationJobStatus.Running == source)
                return JobStatus.Running;
            if (Azure.ResourceManager.Automation.Models.AutomationJobStatus.Stopped == source)
                return JobStatus.Stopped;
            if (Azure.ResourceManager.Automation.Models.AutomationJobStatus.Stopping == source)
                return JobStatus.Stopping;
            if (Azure.ResourceManager.Automation.Models.AutomationJobStatus.Suspended == source)
                return JobStatus.Suspended;
            if (Azure.ResourceManager.Automation.Models.AutomationJobStatus.Suspending == source)
                return JobStatus.Suspending;

            // Default here is null, so an unmatched status is not an error; the job converter
            // below turns that null into JobStatus.New, the same as a missing status.
            return default;
        }

        /// <summary>
        /// Converts the specified AutomationJobStream.
        /// </summary>
        public static RunbookJobStream ConvertToLocalCopy(
            this Azure.ResourceManager.Automation.Models.AutomationJobStream source)
        {
            Ensure.That(source, nameof(source)).IsNotNull();

            // The stream ID goes through the constructor. Time is copied as given, without the
            // ToUniversalTimeWithoutMilliseconds step the job converters apply to their
            // timestamps.
            return new RunbookJobStream(source.JobStreamId)
            {
                StreamText = source.StreamText,
                StreamType = source.StreamType?.ConvertToLocalCopy() ?? JobStreamType.Output,
                Summary = source.Summary,
                CreateTime = source.Time
            };
        }

        /// <summary>
        /// Converts the specified cloud job stream type to the local enum value.
        /// </summary>
        public static JobStreamType ConvertToLocalCopy(this Azure.ResourceManager.Automation.Models.AutomationJobStreamType jobStreamType)
        {
            if (Azure.ResourceManager.Automation.Models.AutomationJobStreamType.Output == jobStreamType)
                return JobStreamType.Output;
            if (Azure.ResourceManager.Automation.Models.AutomationJobStreamType.Debug == jobStreamType)
                return JobStreamType.Debug;
            if (Azure.ResourceManager.Automation.Models.AutomationJobStreamType.Error == jobStreamType)
                return JobStreamType.Error;
            if (Azure.ResourceManager.Automation.Models.AutomationJobStreamType.Warning == jobStreamType)
                return JobStreamType.Warning;
            if (Azure.ResourceManager.Automation.Models.AutomationJobStreamType.Progress == jobStreamType)
                return JobStreamType.Progress;
            if (Azure.ResourceManager.Automation.Models.AutomationJobStreamType.Verbose == jobStreamType)
                return JobStreamType.Verbose;
            if (Azure.ResourceManager.Automation.Models.AutomationJobStreamType.Any == jobStreamType)
                return JobStreamType.Any;

            // Unlike the other scalar converters, an unmatched stream type neither throws nor
            // returns null but is reported as Output.
            return JobStreamType.Output;
        }

        /// <summary>
        /// Converts the specified AutomationJobData.
        /// </summary>
        public static RunbookJob ConvertToLocalCopy(this AutomationJobData source)
        {
            Ensure.That(source, nameof(source)).IsNotNull();
            // The job ID is required: without it no local job can be constructed, so conversion
            // stops with a CloudOperationException instead of inventing an identifier.
            var jobId = source.JobId ?? throw new CloudOperationException("Job ID is undefined");
            return new RunbookJob(jobId)
            {
                AutomationAccountName = Ensure.That(source.Id.Parent?.Name).IsNotNullOrEmpty().Value,
                ResourceGroupName = Ensure.That(source.Id.ResourceGroupName).IsNotNullOrEmpty().Value,
                SubscriptionId = Ensure.String.IsGuid(source.Id.SubscriptionId),
                CreationTime = source.CreatedOn?.ToUniversalTimeWithoutMilliseconds() ?? DateTimeOffset.Now,
                LastModifiedTime = source.LastModifiedOn?.ToUniversalTimeWithoutMilliseconds(),
                LastStatusModifiedTime = source.LastStatusModifiedOn?.ToUniversalTimeWithoutMilliseconds(),
                EndTime = source.EndOn?.ToUniversalTimeWithoutMilliseconds(),
                Exception = source.Exception ?? "",
                RunbookName = source.RunbookName,
                Parameters = source.Parameters,
                StartTime = source.StartOn?.ToUniversalTimeWithoutMilliseconds(),
                StartedBy = source.StartedBy,
                Status = source.Status?.ConvertToLocalCopy() ?? JobStatus.New,
                StatusDetails = source.StatusDetails,
                RunOn = source.RunOn
            };
        }

        /// <summary>
        /// Converts the specified RunbookTestJob.
        /// </summary>
        public static RunbookTestJob ConvertToLocalCopy(this Azure.ResourceManager.Automation.Models.RunbookTestJob runbookTestJob)
        {
            // Exception is copied as given here, so it can stay null, unlike the job converter's
            // empty-string substitution.
            return new RunbookTestJob
            {
                CreateTime = runbookTestJob.CreatedOn?.ToUniversalTimeWithoutMilliseconds(),
                LastModifiedTime = runbookTestJob.LastModifiedOn?.ToUniversalTimeWithoutMilliseconds(),
                LastStatusModifiedTime = runbookTestJob.LastStatusModifiedOn?.ToUniversalTimeWithoutMilliseconds(),
                Parameters = runbookTestJob.Parameters,
                StartTime = runbookTestJob.StartOn?.ToUniversalTimeWithoutMilliseconds(),
                Status = Enum.TryParse(runbookTestJob.Status, out JobStatus status) ? status : JobStatus.New,
                StatusDetails = runbookTestJob.StatusDetails,
                Exception = runbookTestJob.Exception
            };
        }

        /// <summary>
        /// Returns true if the runbook has a draft version.
        /// </summary>
        public static bool HasDraft(this AutomationRunbookData source)
        {
            Ensure.That(source, nameof(source)).IsNotNull();

            // A runbook with no reported state counts as having no draft.
            if (source.State == null)
                return false;

            return source.State.Value.HasDraft();
        }

        /// <summary>
        /// Returns true if the runbook has a published version.
        /// </summary>
        public static bool IsPublished(this AutomationRunbookData source)
        {
            Ensure.That(source, nameof(source)).IsNotNull();

            // Same null rule as HasDraft: no reported state means not published.
            if (source.State == null)
                return false;

            return source.State.Value.IsPublished();
        }

        /// <summary>
        /// Returns true if the runbook with the given state has a draft version (i.e. new or edited).
        /// </summary>
        public static bool HasDraft(this Azure.ResourceManager.Automation.Models.RunbookState value)
        {
            // New and Edit both carry a draft and Published alone does not; any other state
            // returns false.
            return value == Azure.ResourceManager.Automation.Models.RunbookState.New || value == Azure.ResourceManager.Automation.Models.RunbookState.Edit;
        }

        /// <summary>
        /// Returns true if the runbook with the given state is published (i.e. published, or edited whilst published).
        /// </summary>
        public static bool IsPublished(this Azure.ResourceManager.Automation.Models.RunbookState value)
        {
            // Edit counts here as well as in HasDraft, so a runbook edited after publication
            // reports both a draft and a published version, while New reports no published
            // version.
            return value == Azure.ResourceManager.Automation.Models.RunbookState.Edit || value == Azure.ResourceManager.Automation.Models.RunbookState.Published;
        }
    }
}
