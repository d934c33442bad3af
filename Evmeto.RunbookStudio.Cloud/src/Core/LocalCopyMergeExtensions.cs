using System;
using System.Collections.Generic;
using System.Linq;
using Azure.ResourceManager.Automation;
using Azure.ResourceManager.Automation.Models;
using Azure.ResourceManager.Models;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models;
using EnsureThat;

namespace Evmeto.RunbookStudio.Cloud.Core
{
    /// <summary>
    /// Extensions for merging data from Azure into local classes
    /// </summary>
    public static class LocalCopyMergeExtensions
    {
        /// <summary>
        /// Loads resource properties from Azure for a <see cref="Evmeto.RunbookStudio.Models.CloudResource"/>
        /// of any type.
        /// </summary>
        /// <param name="source">Source <see cref="Evmeto.RunbookStudio.Models.CloudResource"/>.</param>
        /// <param name="other">Information about <see cref="Evmeto.RunbookStudio.Models.CloudResource"/>
        /// as returned by Azure Automation.</param>
        /// <returns>Instance of <see cref="Evmeto.RunbookStudio.Models.CloudResource"/> with properties
        /// populated from <paramref name="other"/>.</returns>
        /// <remarks>Use a specific merge method if you already know what type the data will be.</remarks>
        public static CloudResource MergeWithDataFromAzure(this CloudResource source, ResourceData other)
        {
            // Dispatches on the runtime type of the local object to the matching typed merge. Each
            // of those throws if the data is of the wrong Azure type. Local types not listed here,
            // including runbooks and job schedules, throw NotImplementedException.
            switch (source)
            {
                case AutomationAccount aa:
                    return aa.MergeWithDataFromAzure(other);
                case ConnectionAsset con:
                    return con.MergeWithDataFromAzure(other);
                case ConnectionTypeAsset cont:
                    return cont.MergeWithDataFromAzure(other);
                case CertificateAsset cert:
                    return cert.MergeWithDataFromAzure(other);
                case CredentialAsset cred:
                    return cred.MergeWithDataFromAzure(other);
                case HybridWorkerGroup hwg:
                    return hwg.MergeWithDataFromAzure(other);
                case ScheduleAsset sched:
                    return sched.MergeWithDataFromAzure(other);
                case VariableAsset va:
                    return va.MergeWithDataFromAzure(other);
                case Webhook webhook:
                    return webhook.MergeWithDataFromAzure(other);
                default:
                    throw new NotImplementedException($"Merge not implemented for type {source.GetType()}.");
            }
        }

        /// <summary>
        /// Loads resource properties for an <see cref="Evmeto.RunbookStudio.Models.AutomationAccount"/>
        /// from Azure.
        /// </summary>
        /// <param name="source">Class to take properties from.</param>
        /// <param name="other">Raw <see cref="AutomationAccountData"/> from Azure.</param>
        /// <returns>Instance of <see cref="Evmeto.RunbookStudio.Models.AutomationAccount"/>
        /// with properties populated from Azure.</returns>
        public static AutomationAccount MergeWithDataFromAzure(this AutomationAccount source, ResourceData other)
        {
            // This pattern is shared by every untyped overload: a null or mismatched data object
            // fails the type test and raises CloudOperationException. With null data, building
            // that message itself fails on GetType.
            return other is AutomationAccountData x
                ? source.MergeWithDataFromAzure(x)
                : throw InvalidResourceDataException(source, other);
        }

        /// <summary>
        /// Loads resource properties for an <see cref="Evmeto.RunbookStudio.Models.AutomationAccount"/>
        /// from Azure.
        /// </summary>
        /// <param name="source">Class to take properties from.</param>
        /// <param name="other">Raw <see cref="AutomationAccountData"/> from Azure.</param>
        /// <returns>Instance of <see cref="Evmeto.RunbookStudio.Models.AutomationAccount"/>
        /// with properties populated from Azure.</returns>
        public static AutomationAccount MergeWithDataFromAzure(this AutomationAccount source, AutomationAccountData other)
        {
            // Times are stored in UTC with milliseconds removed, so a local value and a freshly
            // loaded value compare equal when only sub-second precision differs.
            source.CloudCreationTime = other.CreatedOn?.ToUniversalTimeWithoutMilliseconds();
            source.CloudModifiedTime = other.LastModifiedOn?.ToUniversalTimeWithoutMilliseconds();

            // The subscription id must parse as a GUID, so a malformed id throws before the
            // remaining properties are set; the time fields above are already updated by then.
            source.ParentId = Ensure.String.IsGuid(other.Id.SubscriptionId);
            source.Location = other.Location;
            source.ResourceGroupName = other.Id.ResourceGroupName;
            source.SyncStatus = SyncStatus.Synchronized;

            return source;
        }

        /// <summary>
        /// Loads resource properties for an <see cref="Evmeto.RunbookStudio.Models.ConnectionAsset"/>
        /// from Azure.
        /// </summary>
        /// <param name="source">Class to take properties from.</param>
        /// <param name="other">Raw <see cref="AutomationConnectionData"/> from Azure.</param>
        /// <returns>Instance of <see cref="Evmeto.RunbookStudio.Models.ConnectionAsset"/>
        /// with properties populated from Azure.</returns>
        public static ConnectionAsset MergeWithDataFromAzure(this ConnectionAsset source, ResourceData other)
        {
            return other is AutomationConnectionData x
                ? source.MergeWithDataFromAzure(x)
                : throw InvalidResourceDataException(source, other);
        }

        /// <summary>
        /// Loads resource properties for an <see cref="Evmeto.RunbookStudio.Models.ConnectionAsset"/>
        /// from Azure.
        /// </summary>
        /// <param name="source">Class to take properties from.</param>
        /// <param name="other">Raw <see cref="AutomationConnectionData"/> from Azure.</param>
        /// <returns>Instance of <see cref="Evmeto.RunbookStudio.Models.ConnectionAsset"/>
        /// with properties populated from Azure.</returns>
        public static ConnectionAsset MergeWithDataFromAzure(this ConnectionAsset source, AutomationConnectionData other)
        {
            Ensure.Any.IsNotNull(source, nameof(source));
            Ensure.Any.IsNotNull(other, nameof(other));

            source.CloudCreationTime = other.CreatedOn?.ToUniversalTimeWithoutMilliseconds();
            source.CloudModifiedTime = other.LastModifiedOn?.ToUniversalTimeWithoutMilliseconds();

            source.SyncStatus = SyncStatus.Synchronized;
            source.Description = other.Description;

            // A different connection type means the stored field names may no longer apply, so old
            // values are dropped before the new ones are written. With the same type, local values
            // for keys Azure does not return are kept.
            if (!other.ConnectionTypeName.Equals(source.ConnectionType))
            {
                source.FieldValues.Clear();
            }
            source.ConnectionType = other.ConnectionTypeName;

            // Entries with a null value are skipped, so a field that Azure leaves empty keeps
            // whatever value the local copy already had.
            foreach (var field in other.FieldDefinitionValues.Where(x => x.Value != null))
            {
                // The indexer overwrites an existing key instead of adding, so a repeated merge
                // never raises on a duplicate field name.
                source.FieldValues[field.Key] = new ConnectionFieldValue(field.Key, field.Value);
            }

            return source;
        }

        /// <summary>
        /// Loads resource properties for an <see cref="Evmeto.RunbookStudio.Models.ConnectionTypeAsset"/>
        /// from Azure.
        /// </summary>
        /// <param name="source">Class to take properties from.</param>
        /// <param name="other">Raw <see cref="AutomationConnectionTypeData"/> from Azure.</param>
        /// <returns>Instance of <see cref="Evmeto.RunbookStudio.Models.ConnectionTypeAsset"/>
        /// with properties populated from Azure.</returns>
        public static ConnectionTypeAsset MergeWithDataFromAzure(this ConnectionTypeAsset source, ResourceData other)
        {
            return other is AutomationConnectionTypeData x
                ? source.MergeWithDataFromAzure(x)
                : throw InvalidResourceDataException(source, other);
        }

        /// <summary>
        /// Loads resource properties for an <see cref="Evmeto.RunbookStudio.Models.ConnectionTypeAsset"/>
        /// from Azure.
        /// </summary>
        /// <param name="source">Class to take properties from.</param>
        /// <param name="other">Raw <see cref="AutomationConnectionTypeData"/> from Azure.</param>
        /// <returns>Instance of <see cref="Evmeto.RunbookStudio.Models.ConnectionTypeAsset"/>
        /// with properties populated from Azure.</returns>
        public static ConnectionTypeAsset MergeWithDataFromAzure(this ConnectionTypeAsset source, AutomationConnectionTypeData other)
        {
            Ensure.Any.IsNotNull(source, nameof(source));
            Ensure.Any.IsNotNull(other, nameof(other));

            source.CloudCreationTime = other.CreatedOn?.ToUniversalTimeWithoutMilliseconds();
            source.CloudModifiedTime = other.LastModifiedOn?.ToUniversalTimeWithoutMilliseconds();

            source.SyncStatus = SyncStatus.Synchronized;
            source.IsGlobal = other.IsGlobal.GetValueOrDefault();

            // Field definitions are rebuilt from scratch on each merge; missing encryption or
            // optional flags default to false.
            source.Fields.Clear();
            source.Fields.AddRange(other.FieldDefinitions
                .Select(item => new ConnectionField
                {
                    Name = item.Key,
                    IsEncrypted = item.Value.IsEncrypted.GetValueOrDefault(),
                    IsOptional = item.Value.IsOptional.GetValueOrDefault(),
                    TypeName = item.Value.FieldDefinitionType,
                }));

            return source;
        }

        /// <summary>
        /// Loads resource properties for an <see cref="Evmeto.RunbookStudio.Models.CertificateAsset"/>
        /// from Azure.
        /// </summary>
        /// <param name="source">Class to take properties from.</param>
        /// <param name="other">Raw <see cref="AutomationCertificateData"/> from Azure.</param>
        /// <returns>Instance of <see cref="Evmeto.RunbookStudio.Models.CertificateAsset"/>
        /// with properties populated from Azure.</returns>
        public static CertificateAsset MergeWithDataFromAzure(this CertificateAsset source, ResourceData other)
        {
            return other is AutomationCertificateData x
                ? source.MergeWithDataFromAzure(x)
                : throw InvalidResourceDataException(source, other);
        }

        /// <summary>
        /// Loads resource properties for an <see cref="Evmeto.RunbookStudio.Models.CertificateAsset"/>
        /// from Azure.
        /// </summary>
        /// <param name="source">Class to take properties from.</param>
        /// <param name="other">Raw <see cref="AutomationCertificateData"/> from Azure.</param>
        /// <returns>Instance of <see cref="Evmeto.RunbookStudio.Models.CertificateAsset"/>
        /// with properties populated from Azure.</returns>
        public static CertificateAsset MergeWithDataFromAzure(this CertificateAsset source, AutomationCertificateData other)
        {
            Ensure.Any.IsNotNull(source, nameof(source));
            Ensure.Any.IsNotNull(other, nameof(other));

            source.CloudCreationTime = other.CreatedOn?.ToUniversalTimeWithoutMilliseconds();
            source.CloudModifiedTime = other.LastModifiedOn?.ToUniversalTimeWithoutMilliseconds();

            source.SyncStatus = SyncStatus.Synchronized;
            source.Description = other.Description;

            source.ExpiryTime = other.ExpireOn?.ToUniversalTimeWithoutMilliseconds();
            source.IsExportable = other.IsExportable.GetValueOrDefault();
            // The thumbprint is stored without surrounding double quotes, so a quoted value like
            // "\"AB12\"" becomes AB12.
            source.Thumbprint = other.ThumbprintString.Trim('"');

            return source;
        }

        /// <summary>
        /// Loads resource properties for an <see cref="Evmeto.RunbookStudio.Models.CredentialAsset"/>
        /// from Azure.
        /// </summary>
        /// <param name="source">Class to take properties from.</param>
        /// <param name="other">Raw <see cref="AutomationCredentialData"/> from Azure.</param>
        /// <returns>Instance of <see cref="Evmeto.RunbookStudio.Models.CredentialAsset"/>
        /// with properties populated from Azure.</returns>
        public static CredentialAsset MergeWithDataFromAzure(this CredentialAsset source, ResourceData other)
        {
            return other is AutomationCredentialData x
                ? source.MergeWithDataFromAzure(x)
                : throw InvalidResourceDataException(source, other);
        }

        /// <summary>
        /// Loads resource properties for an <see cref="Evmeto.RunbookStudio.Models.CredentialAsset"/>
        /// from Azure.
        /// </summary>
        /// <param name="source">Class to take properties from.</param>
        /// <param name="other">Raw <see cref="AutomationCredentialData"/> from Azure.</param>
        /// <returns>Instance of <see cref="Evmeto.RunbookStudio.Models.CredentialAsset"/>
        /// with properties populated from Azure.</returns>
        public static CredentialAsset MergeWithDataFromAzure(this CredentialAsset source, AutomationCredentialData other)
        {
            Ensure.Any.IsNotNull(source, nameof(source));
            Ensure.Any.IsNotNull(other, nameof(other));

            source.CloudCreationTime = other.CreatedOn?.ToUniversalTimeWithoutMilliseconds();
            source.CloudModifiedTime = other.LastModifiedOn?.ToUniversalTimeWithoutMilliseconds();

            source.SyncStatus = SyncStatus.Synchronized;
            source.Description = other.Description;
            source.UserName = other.UserName;

            return source;
        }

        /// <summary>
        /// Loads resource properties for an <see cref="Evmeto.RunbookStudio.Models.ScheduleAsset"/>
        /// from Azure.
        /// </summary>
        /// <param name="source">Class to take properties from.</param>
        /// <param name="other">Raw <see cref="AutomationScheduleData"/> from Azure.</param>
        /// <returns>Instance of <see cref="Evmeto.RunbookStudio.Models.ScheduleAsset"/>
        /// with properties populated from Azure.</returns>
        public static ScheduleAsset MergeWithDataFromAzure(this ScheduleAsset source, ResourceData other)
        {
            return other is AutomationScheduleData x
                ? source.MergeWithDataFromAzure(x)
                : throw InvalidResourceDataException(source, other);
        }

        /// <summary>
        /// Loads resource properties for an <see cref="Evmeto.RunbookStudio.Models.JobSchedule"/>
        /// from Azure.
        /// </summary>
        /// <param name="source">Class to take properties from.</param>
        /// <param name="other">Raw <see cref="AutomationJobScheduleData"/> from Azure.</param>
        /// <returns>Instance of <see cref="Evmeto.RunbookStudio.Models.JobSchedule"/>
        /// with properties populated from Azure.</returns>
        public static JobSchedule MergeWithDataFromAzure(this JobSchedule source, ResourceData other)
        {
            return other is AutomationJobScheduleData x
                ? source.MergeWithDataFromAzure(x)
                : throw InvalidResourceDataException(source, other);
        }

        /// <summary>
        /// Loads resource properties for an <see cref="Evmeto.RunbookStudio.Models.JobSchedule"/>
        /// from Azure.
        /// </summary>
        /// <param name="source">Class to take properties from.</param>
        /// <param name="other">Raw <see cref="AutomationJobScheduleData"/> from Azure.</param>
        /// <returns>Instance of <see cref="Evmeto.RunbookStudio.Models.JobSchedule"/>
        /// with properties populated from Azure.</returns>
        public static JobSchedule MergeWithDataFromAzure(this JobSchedule source, AutomationJobScheduleData other)
        {
            Ensure.Any.IsNotNull(source, nameof(source));
            Ensure.Any.IsNotNull(other, nameof(other));

            source.SyncStatus = SyncStatus.Synchronized;
            source.RunbookName = other.RunbookName;
            source.ScheduleName = other.ScheduleName;
            source.RunOn = other.RunOn;

            // The parameters are replaced wholesale, so local entries that Azure did not return
            // are removed.
            source.Parameters.Clear();
            source.Parameters.AddRange(other.Parameters);

            return source;
        }

        /// <summary>
        /// Loads resource properties for an <see cref="Evmeto.RunbookStudio.Models.ScheduleAsset"/>
        /// from Azure.
        /// </summary>
        /// <param name="source">Class to take properties from.</param>
        /// <param name="other">Raw <see cref="AutomationScheduleData"/> from Azure.</param>
        /// <returns>Instance of <see cref="Evmeto.RunbookStudio.Models.ScheduleAsset"/>
        /// with properties populated from Azure.</returns>
        public static ScheduleAsset MergeWithDataFromAzure(this ScheduleAsset source, AutomationScheduleData other)
        {
            Ensure.Any.IsNotNull(source, nameof(source));
            Ensure.Any.IsNotNull(other, nameof(other));

            source.CloudCreationTime = other.CreatedOn?.ToUniversalTimeWithoutMilliseconds();
            source.CloudModifiedTime = other.LastModifiedOn?.ToUniversalTimeWithoutMilliseconds();

            source.SyncStatus = SyncStatus.Synchronized;
            source.AdvancedSchedule = other.AdvancedSchedule.ToLocal();
            source.Description = other.Description;
            source.ExpiryTime = ConvertExpiryTime(other.ExpireOn);
            source.Frequency = other.Frequency.ConvertToLocal();
            source.IsEnabled = other.IsEnabled.GetValueOrDefault();
            // Interval is formatted to text first so the same parse covers every numeric form
            // Azure returns, with null becoming an empty string.
            var intervalString = other.Interval?.ToString() ?? string.Empty;
            // Only intervals that fit in a byte (0 to 255) are kept; a larger interval, or a
            // missing one that becomes an empty string, fails to parse and leaves Interval null
            // instead of throwing.
            source.Interval = byte.TryParse(intervalString, out var i) ? i : (byte?)null;
            // The next run and start times are converted to UTC and trimmed as two separate steps,
            // giving the same result as the combined helper used elsewhere.
            source.NextRun = other.NextRunOn?.ToUniversalTime().TrimMilliseconds();
            source.StartTime = other.StartOn?.ToUniversalTime().TrimMilliseconds();

            return source;

            DateTimeOffset? ConvertExpiryTime(DateTimeOffset? value)
            {
                // Azure reports a schedule with no expiry as a date in the year of
                // DateTimeOffset.MaxValue (9999); any such value maps to null so the local model
                // treats it as never expiring. The year is compared after converting to UTC, and a
                // null input stays null.
                return value?.ToUniversalTime().Year == DateTimeOffset.MaxValue.Year
                    ? null
                    : value;
            }
        }

        /// <summary>
        /// Loads resource properties for an <see cref="Evmeto.RunbookStudio.Models.VariableAsset"/>
        /// from Azure.
        /// </summary>
        /// <param name="source">Class to take properties from.</param>
        /// <param name="other">Raw <see cref="AutomationVariableData"/> from Azure.</param>
        /// <returns>Instance of <see cref="Evmeto.RunbookStudio.Models.VariableAsset"/>
        /// with properties populated from Azure.</returns>
        public static VariableAsset MergeWithDataFromAzure(this VariableAsset source, ResourceData other)
        {
            return other is AutomationVariableData x
                ? source.MergeWithDataFromAzure(x)
                : throw InvalidResourceDataException(source, other);
        }

        /// <summary>
        /// Loads resource properties for an <see cref="Evmeto.RunbookStudio.Models.VariableAsset"/>
        /// from Azure.
        /// </summary>
        /// <param name="source">Class to take properties from.</param>
        /// <param name="other">Raw <see cref="AutomationVariableData"/> from Azure.</param>
        /// <returns>Instance of <see cref="Evmeto.RunbookStudio.Models.VariableAsset"/>
        /// with properties populated from Azure.</returns>
        public static VariableAsset MergeWithDataFromAzure(this VariableAsset source, AutomationVariableData other)
        {
            Ensure.Any.IsNotNull(source, nameof(source));
            Ensure.Any.IsNotNull(other, nameof(other));

            source.CloudCreationTime = other.CreatedOn?.ToUniversalTimeWithoutMilliseconds();
            source.CloudModifiedTime = other.LastModifiedOn?.ToUniversalTimeWithoutMilliseconds();

            source.SyncStatus = SyncStatus.Synchronized;
            source.Description = other.Description;
            source.IsEncrypted = other.IsEncrypted.GetValueOrDefault();
            source.Value = other.Value;

            return source;
        }

        /// <summary>
        /// Loads resource properties for an <see cref="Evmeto.RunbookStudio.Models.Webhook"/>
        /// from Azure.
        /// </summary>
        /// <param name="source">Class to take properties from.</param>
        /// <param name="other">Raw <see cref="AutomationWebhookData"/> from Azure.</param>
        /// <returns>Instance of <see cref="Evmeto.RunbookStudio.Models.Webhook"/>
        /// with properties populated from Azure.</returns>
        public static Webhook MergeWithDataFromAzure(this Webhook source, ResourceData other)
        {
            return other is AutomationWebhookData x
                ? source.MergeWithDataFromAzure(x)
                : throw InvalidResourceDataException(source, other);
        }

        /// <summary>
        /// Loads resource properties for an <see cref="Evmeto.RunbookStudio.Models.Webhook"/>
        /// from Azure.
        /// </summary>
        /// <param name="source">Class to take properties from.</param>
        /// <param name="other">Raw <see cref="AutomationWebhookData"/> from Azure.</param>
        /// <returns>Instance of <see cref="Evmeto.RunbookStudio.Models.Webhook"/>
        /// with properties populated from Azure.</returns>
        public static Webhook MergeWithDataFromAzure(this Webhook source, AutomationWebhookData other)
        {
            Ensure.Any.IsNotNull(source, nameof(source));
            Ensure.Any.IsNotNull(other, nameof(other));

            source.CloudCreationTime = other.CreatedOn?.ToUniversalTimeWithoutMilliseconds();
            source.CloudModifiedTime = other.LastModifiedOn?.ToUniversalTimeWithoutMilliseconds();

            source.SyncStatus = SyncStatus.Synchronized;
            source.RunbookName = other.RunbookName;
            source.ExpiryTime = other.ExpireOn?.ToUniversalTimeWithoutMilliseconds();
            source.IsEnabled = other.IsEnabled.GetValueOrDefault();
            source.RunOn = other.RunOn;

            // As with job schedules, the parameters are replaced wholesale so the webhook matches
            // Azure exactly.
            source.Parameters.Clear();
            source.Parameters.AddRange(other.Parameters);

            return source;
        }

        /// <summary>
        /// Creates an on-prem copy of an Azure runbook
        /// </summary>
        /// <param name="source">Azure runbook as <see cref="AutomationRunbookData"/></param>
        /// <returns>on-prem copy of Azure runbook as <see cref="Evmeto.RunbookStudio.Models.RunbookAsset"/></returns>
        public static RunbookAsset ToOnPrem(this AutomationRunbookData source)
        {
            Ensure.Any.IsNotNull(source, nameof(source));

            // Starts from a new local object, so every property comes from Azure alone.
            return new RunbookAsset().MergeWithDataFromAzure(source);
        }

        /// <summary>
        /// Merges a local <see cref="RunbookAsset"/> with Azure data
        /// </summary>
        /// <param name="source">Local <see cref="RunbookAsset"/> provided for merging values with Azure data</param>
        /// <param name="other">Azure data of type <see cref="AutomationRunbookData"/></param>
        /// <returns><see cref="Evmeto.RunbookStudio.Models.RunbookAsset"/> with values merged from Azure data</returns>
        public static RunbookAsset MergeWithDataFromAzure(this RunbookAsset source, AutomationRunbookData other)
        {
            Ensure.Any.IsNotNull(source, nameof(source));
            Ensure.Any.IsNotNull(other, nameof(other));

            source.CloudCreationTime = other.CreatedOn?.ToUniversalTimeWithoutMilliseconds();
            source.CloudModifiedTime = other.LastModifiedOn?.ToUniversalTimeWithoutMilliseconds();

            source.SyncStatus = SyncStatus.Synchronized;
            // A missing runbook type or state throws instead of falling back to a default. The
            // sync status was already set above, so a throw here leaves the object marked InSync
            // with only its times updated.
            source.RunbookType = (other.RunbookType ?? throw new CloudOperationException("Runbook type is undefined.")).ConvertToLocal();
            source.RunbookState = (other.State ?? throw new CloudOperationException("Runbook state is undefined")).ConvertToLocal();

            source.Description = other.Description;
            source.LastModifiedBy = other.LastModifiedBy;
            // A missing trace level maps to 0, which is cast straight to the local enum without a
            // range check.
            source.LogActivityTrace = (LogActivityTrace)(other.LogActivityTrace ?? 0);
            source.LogProgress = other.IsLogProgressEnabled ?? default;
            source.LogVerbose = other.IsLogVerboseEnabled ?? default;

            // Lists are cleared and refilled instead of merged, so the local copy ends with
            // exactly the Azure entries and nothing stale.
            source.OutputTypes.Clear();
            source.OutputTypes.AddRange(other.OutputTypes);

            source.Parameters.Clear();
            // Each parameter is built with its name and the upper-invariant form of that name as
            // its second argument, for example "VmName" and "VMNAME".
            source.Parameters.AddRange(other.Parameters.Select(x => new Parameter(x.Key, x.Key.ToUpperInvariant())
            {
                IsRequired = x.Value.IsMandatory.GetValueOrDefault(),
                TypeName = x.Value.RunbookParameterType,
                DefaultValue = x.Value.DefaultValue,
            }));

            source.Tags.Clear();
            source.Tags.AddRange(other.Tags);

            return source;
        }

        /// <summary>
        /// Creates an on-prem copy of an Azure runbook draft
        /// </summary>
        /// <param name="other">Azure runbook as <see cref="AutomationRunbookDraft"/></param>
        /// <returns>on-prem copy of Azure runbook as <see cref="Evmeto.RunbookStudio.Models.RunbookDraft"/></returns>
        public static RunbookDraft ToOnPrem(this AutomationRunbookDraft other)
        {
            // Unlike the runbook version, this does not check for null before creating the copy;
            // the merge then rejects null data through its own checks.
            return new RunbookDraft().MergeWithDataFromAzure(other);
        }

        /// <summary>
        /// Merges a local <see cref="RunbookDraft"/> with Azure data
        /// </summary>
        /// <param name="source">Local <see cref="RunbookDraft"/> provided for merging values with Azure data</param>
        /// <param name="other">Azure data of type <see cref="AutomationRunbookDraft"/></param>
        /// <returns><see cref="Evmeto.RunbookStudio.Models.RunbookDraft"/> with values merged from Azure data</returns>
        public static RunbookDraft MergeWithDataFromAzure(this RunbookDraft source, AutomationRunbookDraft other)
        {
            Ensure.Any.IsNotNull(source, nameof(source));
            Ensure.Any.IsNotNull(other, nameof(other));

            source.CloudCreationTime = other.CreatedOn?.ToUniversalTimeWithoutMilliseconds();
            source.CloudModifiedTime = other.LastModifiedOn?.ToUniversalTimeWithoutMilliseconds();

            // A missing edit flag is read as false.
            source.InEdit = other.IsInEditMode ?? default;

            source.OutputTypes.Clear();
            source.OutputTypes.AddRange(other.OutputTypes);

            source.Parameters.Clear();
            source.Parameters.AddRange(other.Parameters.Select(x => new Parameter(x.Key, x.Key.ToUpperInvariant())
            {
                IsRequired = x.Value.IsMandatory.GetValueOrDefault(),
                TypeName = x.Value.RunbookParameterType,
                DefaultValue = x.Value.DefaultValue,
            }));

            return source;
        }

        /// <summary>
        /// Loads resource properties for an <see cref="Evmeto.RunbookStudio.Models.HybridWorkerGroup"/>
        /// from Azure.
        /// </summary>
        /// <param name="source">Class to take properties from.</param>
        /// <param name="other">Raw <see cref="HybridRunbookWorkerGroupData"/> from Azure.</param>
        /// <returns>Instance of <see cref="Evmeto.RunbookStudio.Models.HybridWorkerGroup"/>
        /// with properties populated from Azure.</returns>
        public static HybridWorkerGroup MergeWithDataFromAzure(this HybridWorkerGroup source, ResourceData other)
        {
            return other is HybridRunbookWorkerGroupData x
                ? source.MergeWithDataFromAzure(x)
                : throw InvalidResourceDataException(source, other);
        }

        /// <summary>
        /// Loads resource properties for an <see cref="Evmeto.RunbookStudio.Models.HybridWorkerGroup"/>
        /// from Azure.
        /// </summary>
        /// <param name="source">Class to take properties from.</param>
        /// <param name="other">Raw <see cref="HybridRunbookWorkerGroupData"/> from Azure.</param>
        /// <returns>Instance of <see cref="Evmeto.RunbookStudio.Models.HybridWorkerGroup"/>
        /// with properties populated from Azure.</returns>
        public static HybridWorkerGroup MergeWithDataFromAzure(this HybridWorkerGroup source, HybridRunbookWorkerGroupData other)
        {
            // Unlike the other typed merges, this one does not check its arguments, so a null
            // argument shows up as a NullReferenceException.
            source.Credential = other.CredentialName;
            source.SyncStatus = SyncStatus.Synchronized;

            return source;
        }

        /// <summary>
        /// Takes a <see cref="Azure.ResourceManager.Automation.Models.AutomationAdvancedSchedule"/> and
        /// converts it into a <see cref="Evmeto.RunbookStudio.Models.AdvancedSchedule"/>
        /// </summary>
        /// <param name="source"><see cref="Azure.ResourceManager.Automation.Models.AutomationAdvancedSchedule"/> instance to convert. May be null.</param>
        /// <returns><see cref="Evmeto.RunbookStudio.Models.AdvancedSchedule"/> instance if source is valid, or null
        /// if the source value is null or contains no data.</returns>
        public static AdvancedSchedule ToLocal(this AutomationAdvancedSchedule source)
        {
            var local = new AdvancedSchedule();

            // Only one kind of advanced schedule is kept, checked in this order: weekdays first,
            // then month days, then monthly occurrences. If Azure sends more than one, the later
            // kinds are ignored.
            if (source?.WeekDays?.Any() == true)
            {
                // Enum.Parse throws if Azure sends a weekday name that is not a DayOfWeek member,
                // and the exception stops the whole merge.
                local.WeekDays.AddRange(source.WeekDays.Select(x => (DayOfWeek)Enum.Parse(typeof(DayOfWeek), x)));
                local.ScheduleType = AdvancedScheduleType.Weekly;

                return local;
            }

            if (source?.MonthDays?.Any() == true)
            {
                local.MonthDays.AddRange(source.MonthDays);
                local.ScheduleType = AdvancedScheduleType.DaysOfMonth;

                return local;
            }

            // If no list has entries, or the source is null, the result is null rather than an
            // empty schedule, as the summary states.
            if (source?.MonthlyOccurrences?.Any() != true)
                return null;

            local.MonthlyOccurrences.AddRange(source.MonthlyOccurrences.Select(
                    x => new MonthlyOccurrence
                    {
                        Day = x.Day.ConvertToLocal(),
                        Occurrence = x.Occurrence
                    }));
            // Monthly occurrences of week days are the DaysOfWeek kind of monthly schedule.
            local.ScheduleType = AdvancedScheduleType.DaysOfWeek;

            return local;
        }

        /// <summary>
        /// Returns the exception instead of throwing it so that callers can use it in a throw
        /// expression inside a conditional.
        /// </summary>
        private static Exception InvalidResourceDataException(CloudResource source, ResourceData other)
        {
            return new CloudOperationException($"Data of type {other.GetType()} is not a valid merge type for {source.GetType()}");
        }
    }
}
