/*
 * Guard extensions on EnsureThat's Ensure.Any, so callers write Ensure.Any.HasData(resource) or
 * Ensure.Any.HasResource(operation). Each guard checks that an Azure SDK resource or ARM operation
 * actually carries a payload and throws the shared CloudOperationException when it does not. Most
 * guards return the data object. The variable and job-schedule guards return the resource itself.
 * A small helper also normalises timestamps to UTC with milliseconds trimmed.
 */
using Azure;
using Azure.ResourceManager;
using Azure.ResourceManager.Automation;
using EnsureThat.Enforcers;
using Evmeto.RunbookStudio.Common.Extensions;
using System;

namespace Evmeto.RunbookStudio.Cloud.Core
{
    public static class EnsureExtensions
    {
        /// <summary>
        /// The single exception all guards throw, so callers can tell an empty Azure response apart
        /// from other failures by its type.
        /// </summary>
        public static CloudOperationException EmptyResponseException()
        {
            return new CloudOperationException("Response from Azure automation does not contain any resource data");
        }

        /// <summary>
        /// The AnyArg receiver is not read; it only lets the guard hang off Ensure.Any. Returns
        /// Data, or throws when Data is null.
        /// </summary>
        public static AutomationAccountData HasData(
            this AnyArg x,
            AutomationAccountResource source)
        {
            return source.Data ?? throw EmptyResponseException();
        }

        /// <summary>
        /// For a long-running ARM operation, HasValue must be true before Value is read. Otherwise
        /// the empty-response exception is thrown in place of the SDK's own error.
        /// </summary>
        public static T HasResource<T>(
            this AnyArg x,
            ArmOperation<T> source)
        {
            if (!source.HasValue)
                throw EmptyResponseException();

            return source.Value;
        }

        public static AutomationRunbookData HasData(
            this AnyArg x,
            AutomationRunbookResource source)
        {
            return source.Data ?? throw EmptyResponseException();
        }

        public static AutomationCertificateData HasData(
            this AnyArg x,
            AutomationCertificateResource source)
        {
            return source.Data ?? throw EmptyResponseException();
        }

        public static AutomationConnectionData HasData(
            this AnyArg x,
            AutomationConnectionResource source)
        {
            return source.Data ?? throw EmptyResponseException();
        }

        public static AutomationConnectionTypeData HasData(
            this AnyArg x,
            AutomationConnectionTypeResource source)
        {
            return source.Data ?? throw EmptyResponseException();
        }

        public static AutomationCredentialData HasData(
            this AnyArg x,
            AutomationCredentialResource source)
        {
            return source.Data ?? throw EmptyResponseException();
        }

        /// <summary>
        /// Tests the resource's HasData flag, not Data, and hands back the same resource so callers
        /// keep its operations.
        /// </summary>
        public static AutomationVariableResource HasData(
            this AnyArg x,
            AutomationVariableResource source,
            string paramName = null)
        {
            if (!source.HasData)
                throw EmptyResponseException();

            return source;
        }

        public static HybridRunbookWorkerGroupData HasData(
            this AnyArg x,
            HybridRunbookWorkerGroupResource source)
        {
            return source.Data ?? throw EmptyResponseException();
        }

        /// <summary>
        /// Same pattern as the variable guard: checks HasData and returns the resource, not its
        /// data.
        /// </summary>
        public static AutomationJobScheduleResource HasData(
            this AnyArg x,
            AutomationJobScheduleResource source,
            string paramName = null)
        {
            if (!source.HasData)
                throw EmptyResponseException();

            return source;
        }

        /// <summary>
        /// Checks the HasData flag first and only then reads Data, so the returned value comes from
        /// a resource known to hold data.
        /// </summary>
        public static AutomationJobData HasData(
            this AnyArg x,
            AutomationJobResource source)
        {
            if (!source.HasData)
                throw EmptyResponseException();

            return source.Data;
        }

        public static AutomationScheduleData HasData(
            this AnyArg x,
            AutomationScheduleResource source)
        {
            return source.Data ?? throw EmptyResponseException();
        }

        public static AutomationWebhookData HasData(
            this AnyArg x,
            AutomationWebhookResource source)
        {
            return source.Data ?? throw EmptyResponseException();
        }

        /// <summary>
        /// Converts to UTC before trimming, so the result always has offset zero. For example,
        /// 10:15 at +02:00 becomes 08:15 at +00:00. The return type is nullable even though the
        /// input is not.
        /// </summary>
        public static DateTimeOffset? ToUniversalTimeWithoutMilliseconds(this DateTimeOffset source)
        {
            return source.ToUniversalTime().TrimMilliseconds();
        }
    }
}
