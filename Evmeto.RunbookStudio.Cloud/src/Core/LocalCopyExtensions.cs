/*
 * Converts the program's local asset models into Azure Automation SDK request objects for
 * create-or-update and patch calls, and builds ARM resource identifiers for accounts,
 * subscriptions, jobs and runbooks. Each method reads one source object and returns a new SDK
 * object, and most first guard their arguments against null. The schedule create path chains the
 * frequency, advanced-schedule and interval helpers, and it writes adjusted start and expiry times
 * back onto the source asset before building the request. A RunOn value of "Azure" is sent as null
 * wherever RunOn is mapped. Enum values are mapped member by member, and an unknown runbook type
 * is rejected with an exception.
 */
using Azure.Core;
using Azure.ResourceManager.Automation;
using Azure.ResourceManager.Automation.Models;
using Azure.ResourceManager.Resources;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models;
using System;
using System.Globalization;
using System.Linq;

namespace Evmeto.RunbookStudio.Cloud.Core
{
    /// <summary>
    /// Methods for dealing with local copies of objects
    /// </summary>
    internal static class LocalCopyExtensions
    {
        /// <summary>
        /// Builds the SDK advanced schedule from the asset's mapped frequency. Weekly schedules get
        /// week-day names and monthly ones get month days and/or weekday occurrences. Every other
        /// frequency returns an empty AutomationAdvancedSchedule.
        /// GetCreateOrUpdateContent(ScheduleAsset) calls this and attaches the result to the
        /// schedule request.
        /// </summary>
        public static AutomationAdvancedSchedule GetAutomationAdvancedSchedule(this ScheduleAsset source)
        {
            EnsureThat.Ensure.Any.IsNotNull(source, nameof(source));

            var output = new AutomationAdvancedSchedule();

            var frequency = source.GetAutomationScheduleFrequency();

            if (frequency == AutomationScheduleFrequency.Week)
            {
                // Each week-day value is sent by its ToString name, so a Monday entry becomes the
                // text "Monday".
                output.WeekDays.AddRange(source.AdvancedSchedule.WeekDays.Select(x => x.ToString()));
            }
            else if (frequency == AutomationScheduleFrequency.Month)
            {
                // only set the month days if there's some value because otherwise the Azure portal doesn't handle it
                if (source.AdvancedSchedule.MonthDays.Any())
                {
                    output.MonthDays.AddRange(source.AdvancedSchedule.MonthDays);
                }

                // same for the monthly occurrences
                if (source.AdvancedSchedule.MonthlyOccurrences.Any())
                {
                    output.MonthlyOccurrences.AddRange(source.AdvancedSchedule.MonthlyOccurrences.Select(x =>
                    {
                        // The day is carried across by name: an occurrence with Day Friday and
                        // Occurrence 2 becomes AutomationDayOfWeek("Friday") with Occurrence 2.
                        var day = new AutomationDayOfWeek(x.Day.ToString());
                        return new AutomationAdvancedScheduleMonthlyOccurrence
                        {
                            Day = day,
                            Occurrence = x.Occurrence
                        };
                    }));
                }
            }

            return output;
        }

        /// <summary>
        /// Maps the local ScheduleFrequency to the SDK member of the same name, for six
        /// frequencies. Both the advanced-schedule builder and the schedule create request depend
        /// on this result.
        /// </summary>
        public static AutomationScheduleFrequency GetAutomationScheduleFrequency(this ScheduleAsset source)
        {
            EnsureThat.Ensure.Any.IsNotNull(source, nameof(source));

            switch (source.Frequency)
            {
                case ScheduleFrequency.OneTime:
                    return AutomationScheduleFrequency.OneTime;
                case ScheduleFrequency.Hour:
                    return AutomationScheduleFrequency.Hour;
                case ScheduleFrequency.Day:
                    return AutomationScheduleFrequency.Day;
                case ScheduleFrequency.Week:
                    return AutomationScheduleFrequency.Week;
                case ScheduleFrequency.Month:
                    return AutomationScheduleFrequency.Month;
                case ScheduleFrequency.Minute:
                    return AutomationScheduleFrequency.Minute;
                default:
                    break;
            }

            string? unknownFrequency = null;
            return unknownFrequency;
        }

        /// <summary>
        /// Returns the interval as BinaryData holding its text form, so an interval whose ToString
        /// gives "3" becomes the bytes of "3". The schedule create path calls this only when
        /// Interval is non-null.
        /// </summary>
        public static BinaryData GetAutomationScheduleInterval(this ScheduleAsset source)
        {
            EnsureThat.Ensure.Any.IsNotNull(source, nameof(source));
            EnsureThat.Ensure.Any.IsNotNull(source.Interval);

            return BinaryData.FromString(source.Interval?.ToString() ?? string.Empty);
        }

        /// <summary>
        /// Credential create content takes name, user name and password in its constructor; the
        /// description is the only optional property set.
        /// </summary>
        public static AutomationCredentialCreateOrUpdateContent GetBuildCreateOrUpdateContent(this CredentialAsset source)
        {
            EnsureThat.Ensure.Any.IsNotNull(source, nameof(source));

            return new AutomationCredentialCreateOrUpdateContent(source.Name, source.UserName, source.Password)
            {
                Description = source.Description
            };
        }

        public static AutomationCertificateCreateOrUpdateContent GetCreateOrUpdateContent(this CertificateAsset source)
        {
            EnsureThat.Ensure.Any.IsNotNull(source, nameof(source));

            // The thumbprint is wrapped in literal double quotes, so ABC12 is sent as "ABC12" with
            // the quote characters included.
            var thumbprint = string.Format(CultureInfo.InvariantCulture, "\"{0}\"", source.Thumbprint);

            return new AutomationCertificateCreateOrUpdateContent(source.Name, source.Data)
            {
                Description = source.Description,
                IsExportable = source.IsExportable,
                ThumbprintString = thumbprint,
            };
        }

        public static AutomationVariableCreateOrUpdateContent GetCreateOrUpdateContent(this VariableAsset source)
        {
            EnsureThat.Ensure.Any.IsNotNull(source, nameof(source));

            return new AutomationVariableCreateOrUpdateContent(source.Name)
            {
                Description = source.Description,
                IsEncrypted = source.IsEncrypted,
                Value = string.IsNullOrEmpty(source.Value) ? null : source.Value
            };
        }

        public static AutomationConnectionCreateOrUpdateContent GetCreateOrUpdateContent(this ConnectionAsset source)
        {
            EnsureThat.Ensure.Any.IsNotNull(source, nameof(source));

            // The connection type is referenced only by name, through an association property.
            var connectionType = new ConnectionTypeAssociationProperty()
            {
                Name = source.ConnectionType
            };

            var output = new AutomationConnectionCreateOrUpdateContent(source.Name, connectionType)
            {
                Description = source.Description
            };

            foreach (var field in source.FieldValues)
            {
                // Copies each field's inner Value under the field's key. Indexer assignment means
                // a repeated key keeps the last value rather than throwing.
                output.FieldDefinitionValues[field.Key] = field.Value.Value;
            }

            return output;
        }

        public static AutomationJobScheduleCreateOrUpdateContent GetCreateOrUpdateContent(this JobSchedule jobSchedule)
        {
            var scheduleAssociationProperty = new ScheduleAssociationProperty
            {
                Name = jobSchedule.ScheduleName
            };

            var runbookAssociationProperty = new RunbookAssociationProperty
            {
                Name = jobSchedule.RunbookName
            };

            var output = new AutomationJobScheduleCreateOrUpdateContent(scheduleAssociationProperty, runbookAssociationProperty)
            {
                RunOn = jobSchedule.RunOn.EqualsIgnoreCase("Azure") ? null : jobSchedule.RunOn
            };

            // Job schedule parameters are copied into the request's own parameter collection.
            output.Parameters.AddRange(jobSchedule.Parameters);

            return output;
        }

        public static AutomationRunbookCreateOrUpdateContent GetCreateOrUpdateContent(this AutomationAccount source, RunbookAsset runbook)
        {
            EnsureThat.Ensure.Any.IsNotNull(source, nameof(source));
            EnsureThat.Ensure.Any.IsNotNull(runbook, nameof(runbook));

            // GetRunbookType runs first and throws for unsupported types before any content
            // exists. The request starts with an empty draft and takes its location from the
            // account, not from the runbook.
            var output = new AutomationRunbookCreateOrUpdateContent(runbook.GetRunbookType())
            {
                Name = runbook.Name,
                Description = runbook.Description,
                Location = source.Location,
                LogActivityTrace = (int)runbook.LogActivityTrace,
                IsLogProgressEnabled = runbook.LogProgress,
                IsLogVerboseEnabled = runbook.LogVerbose,
                Draft = new AutomationRunbookDraft(),
            };

            output.Tags.AddRange(runbook.Tags);

            return output;
        }

        /// <summary>
        /// Builds the schedule create request. Its side effect is that the asset's StartTime and
        /// ExpiryTime are updated in place, so the caller's object reflects the times actually
        /// sent. Frequency and advanced schedule are derived before the time adjustments, but they
        /// do not depend on them.
        /// </summary>
        public static AutomationScheduleCreateOrUpdateContent GetCreateOrUpdateContent(this ScheduleAsset source)
        {
            var frequency = source.GetAutomationScheduleFrequency();
            var advancedSchedule = source.GetAutomationAdvancedSchedule();

            // Azure ARM won't schedule something in the past so set an arbitrary 10 min in the future, if we need to
            var earliestStartTime = DateTimeOffset.UtcNow.ToNearestMinute().AddMinutes(10);
            // Example: if ToNearestMinute gives 14:03, the earliest start is 14:13; a start of
            // 14:05 is raised to 14:13, while 15:00 is kept.
            if (source.StartTime < earliestStartTime)
            {
                source.StartTime = earliestStartTime;
            }

            // Keeps expiry no earlier than the possibly raised start: an expiry of 14:10 becomes
            // 14:13 in the example above. A null expiry compares false and stays null.
            if (source.ExpiryTime < source.StartTime)
            {
                source.ExpiryTime = source.StartTime;
            }

            // StartTime must be set by the caller. A null start compares false above, so it is
            // left null.
            var output = new AutomationScheduleCreateOrUpdateContent(source.Name, source.StartTime!.Value, frequency)
            {
                Description = source.Description,
                ExpireOn = source.ExpiryTime?.ToUniversalTime() ?? DateTimeOffset.MaxValue,
                TimeZone = "UTC",
                AdvancedSchedule = advancedSchedule,
            };

            if (source.Interval != null)
            {
                output.Interval = source.GetAutomationScheduleInterval();
            }

            return output;
        }

        /// <summary>
        /// Builds the webhook create request after clamping the expiry into the range from now plus
        /// 10 minutes to now plus 10 years less one day. Unlike the schedule path, it adjusts a
        /// local copy and leaves the Webhook object unchanged.
        /// </summary>
        public static AutomationWebhookCreateOrUpdateContent GetCreateOrUpdateContent(this Webhook webhook)
        {
            // Azure ARM won't schedule something in the past so set an arbitrary value (10 minutes) in the future, if we need to
            var earliestExpiryTime = DateTimeOffset.UtcNow.ToNearestMinute().AddMinutes(10);

            // similarly can't schedule something too far in the future, use day before max date seen in automation account
            var latestExpiryTime = DateTimeOffset.UtcNow.ToNearestMinute().AddYears(10).AddDays(-1);

            var expiryTime = webhook.ExpiryTime;
            // Example: with now at 09:00, an expiry of 08:30 becomes 09:10. An expiry 20 years
            // ahead falls to the upper bound in the next check. A null expiry fails both
            // comparisons.
            if (expiryTime < earliestExpiryTime)
            {
                expiryTime = earliestExpiryTime;
            }

            if (latestExpiryTime < expiryTime)
            {
                expiryTime = latestExpiryTime;
            }

            var output = new AutomationWebhookCreateOrUpdateContent(webhook.Name)
            {
                IsEnabled = webhook.IsEnabled,
                ExpireOn = expiryTime ?? DateTimeOffset.MaxValue,
                RunbookName = webhook.RunbookName,
                RunOn = webhook.RunOn.EqualsIgnoreCase("Azure") ? null : webhook.RunOn,
                Uri = new Uri(webhook.Uri!),
            };

            output.Parameters.AddRange(webhook.Parameters);

            return output;
        }

        /// <summary>
        /// The certificate patch carries only name and description. Data, thumbprint and
        /// exportability are sent only through the create path.
        /// </summary>
        public static AutomationCertificatePatch GetPatch(this CertificateAsset source)
        {
            EnsureThat.Ensure.Any.IsNotNull(source, nameof(source));

            return new AutomationCertificatePatch
            {
                Name = source.Name,
                Description = source.Description
            };
        }

        public static AutomationVariablePatch GetPatch(this VariableAsset source)
        {
            EnsureThat.Ensure.Any.IsNotNull(source, nameof(source));

            // Unlike the create path, the value is passed through as-is, so an empty string is
            // sent rather than null.
            return new AutomationVariablePatch
            {
                Description = source.Description,
                Name = source.Name,
                Value = source.Value
            };
        }

        public static AutomationConnectionPatch GetPatch(this ConnectionAsset source)
        {
            EnsureThat.Ensure.Any.IsNotNull(source, nameof(source));

            var output = new AutomationConnectionPatch
            {
                Description = source.Description,
                Name = source.Name
            };

            foreach (var field in source.FieldValues)
            {
                output.FieldDefinitionValues[field.Key] = field.Value.Value;
            }

            return output;
        }

        /// <summary>
        /// The credential patch sends the user name and password along with name and description.
        /// </summary>
        public static AutomationCredentialPatch GetPatch(this CredentialAsset source)
        {
            EnsureThat.Ensure.Any.IsNotNull(source, nameof(source));

            return new AutomationCredentialPatch
            {
                Description = source.Description,
                Name = source.Name,
                Password = source.Password,
                UserName = source.UserName
            };
        }

        /// <summary>
        /// Mirrors the runbook create content, except that no runbook type or draft is set, since a
        /// patch changes properties only.
        /// </summary>
        public static AutomationRunbookPatch GetPatch(this AutomationAccount source, RunbookAsset runbook)
        {
            EnsureThat.Ensure.Any.IsNotNull(source, nameof(source));
            EnsureThat.Ensure.Any.IsNotNull(runbook, nameof(runbook));

            var output = new AutomationRunbookPatch
            {
                Name = runbook.Name,
                Description = runbook.Description,
                Location = source.Location,
                LogActivityTrace = (int)runbook.LogActivityTrace,
                IsLogProgressEnabled = runbook.LogProgress,
                IsLogVerboseEnabled = runbook.LogVerbose,
            };

            output.Tags.AddRange(runbook.Tags);

            return output;
        }

        /// <summary>
        /// The webhook patch carries no expiry or URI, so these keep their existing values. The
        /// description is sent here, although the create path does not set it.
        /// </summary>
        public static AutomationWebhookPatch GetPatch(this Webhook webhook)
        {
            var output = new AutomationWebhookPatch
            {
                Name = webhook.Name,
                Description = webhook.Description,
                IsEnabled = webhook.IsEnabled,

                RunOn = webhook.RunOn.EqualsIgnoreCase("Azure") ? null : webhook.RunOn,
            };

            output.Parameters.AddRange(webhook.Parameters);

            return output;
        }

        /// <summary>
        /// The schedule patch changes only name, enabled flag and description. Unlike the create
        /// path, it leaves the asset's start and expiry times untouched.
        /// </summary>
        public static AutomationSchedulePatch GetPatch(this ScheduleAsset source)
        {
            return new AutomationSchedulePatch
            {
                Name = source.Name,
                IsEnabled = source.IsEnabled,
                Description = source.Description,
            };
        }

        /// <summary>
        /// Maps each of the seven known runbook types to the SDK member of the same name. Any other
        /// value throws CloudOperationException, which stops the create request before anything is
        /// sent.
        /// </summary>
        public static AutomationRunbookType GetRunbookType(this RunbookAsset source)
        {
            switch (source.RunbookType)
            {
                case RunbookType.Graph:
                    return AutomationRunbookType.Graph;
                case RunbookType.GraphPowerShell:
                    return AutomationRunbookType.GraphPowerShell;
                case RunbookType.GraphPowerShellWorkflow:
                    return AutomationRunbookType.GraphPowerShellWorkflow;
                case RunbookType.PowerShell:
                    return AutomationRunbookType.PowerShell;
                case RunbookType.PowerShellWorkflow:
                    return AutomationRunbookType.PowerShellWorkflow;
                case RunbookType.Python2:
                    return AutomationRunbookType.Python2;
                case RunbookType.Python3:
                    return AutomationRunbookType.Python3;
                default:
                    throw new CloudOperationException($"Cannot create runbook of type {source.RunbookType}.");
            }
        }

        public static ResourceIdentifier GetResourceIdentifier(this AutomationAccount source)
        {
            EnsureThat.Ensure.Any.IsNotNull(source, nameof(source));

            // The account's ParentId Guid is used as the subscription segment. It is formatted
            // with "D", the 36-character hyphenated form.
            return AutomationAccountResource.CreateResourceIdentifier(source.ParentId.ToString("D"), source.ResourceGroupName, source.Name);
        }

        public static ResourceIdentifier GetResourceIdentifier(this Subscription source)
        {
            EnsureThat.Ensure.Any.IsNotNull(source, nameof(source));

            // Builds the /subscriptions/{id} identifier from the subscription Guid in "D" form.
            return SubscriptionResource.CreateResourceIdentifier(source.Id.ToString("D"));
        }

        public static ResourceIdentifier GetResourceIdentifier(this RunbookJob source)
        {
            EnsureThat.Ensure.Any.IsNotNull(source, nameof(source));

            // Builds the job identifier from the subscription, resource group, account and job
            // names stored on the job itself.
            return AutomationJobResource.CreateResourceIdentifier(source.SubscriptionId.ToString("D"), source.ResourceGroupName, source.AutomationAccountName, source.JobName);
        }

        public static ResourceIdentifier GetResourceIdentifier(this AutomationAccount automationAccount, RunbookAsset runbook)
        {
            EnsureThat.Ensure.Any.IsNotNull(automationAccount, nameof(automationAccount));
            EnsureThat.Ensure.Any.IsNotNull(runbook, nameof(runbook));

            // Builds the runbook identifier under the account, using the account's ParentId as the
            // subscription in the same way as the account identifier.
            return AutomationRunbookResource.CreateResourceIdentifier(automationAccount.ParentId.ToString("D"), automationAccount.ResourceGroupName, automationAccount.Name, runbook.Name);
        }
    }
}
