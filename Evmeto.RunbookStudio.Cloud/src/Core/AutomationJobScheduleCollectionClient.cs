/*
 * Connects an Azure Automation job schedule collection to the generic base client. A job schedule
 * is identified by a GUID that is stored in its Name. Create waits until Azure finishes, while
 * Delete only starts the deletion. Get and List use an existing local copy found by ID and build a
 * new JobSchedule from Azure data only when none exists. Update and CreateLocalCopy are not
 * supported.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Azure.ResourceManager.Automation;
using Azure.ResourceManager.Automation.Models;
using EnsureThat;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Cloud.Core
{
    public sealed class AutomationJobScheduleCollectionClient : AutomationCollectionClientBase<JobSchedule>
    {
        private readonly AutomationJobScheduleCollection _collection;

        public AutomationJobScheduleCollectionClient(CloudResource parent, AutomationJobScheduleCollection collection, ICloudResourceStore cloudResourceStore) : base(parent, cloudResourceStore)
        {
            _collection = Ensure.Any.IsNotNull(collection, nameof(collection));
        }

        protected override async Task<JobSchedule> CreateCore(JobSchedule jobSchedule)
        {
            // Name must parse as a GUID, because it becomes the job schedule ID in Azure.
            var jobScheduleId = Ensure.String.IsGuid(jobSchedule.Name);
            AutomationJobScheduleCreateOrUpdateContent createRequest = jobSchedule.GetCreateOrUpdateContent();

            // WaitUntil.Completed makes operation.Value hold the finished resource, which is then
            // merged into the local object.
            var operation = await _collection.CreateOrUpdateAsync(Azure.WaitUntil.Completed, jobScheduleId, createRequest).ConfigureAwait(false);

            return jobSchedule.MergeWithDataFromAzure(Ensure.Any.HasData(operation.Value).Data);
        }

        protected override async Task DeleteCore(JobSchedule jobSchedule)
        {
            // A name that is not a GUID throws here. A schedule that is not found gives a 404,
            // which the base Delete ignores.
            var result = await _collection.GetAsync(new Guid(jobSchedule.Name)).ConfigureAwait(false);

            // WaitUntil.Started returns once Azure accepts the request, so the schedule may still
            // exist when Delete returns.
            await result.Value.DeleteAsync(Azure.WaitUntil.Started).ConfigureAwait(false);
        }

        protected override async Task<JobSchedule> GetCore(string name)
        {
            var result = await _collection.GetAsync(new Guid(name)).ConfigureAwait(false);

            // A 404 from GetAsync reaches the base Get, which turns it into null.
            return MergeWithLocalCopy(Ensure.Any.HasData(result.Value).Data);
        }

        protected override async Task<IList<JobSchedule>> ListCore()
        {
            var result = new List<JobSchedule>();

            await foreach (AutomationJobScheduleResource scheduleResource in _collection.GetAllAsync().ConfigureAwait(false))
            {
                AutomationJobScheduleData scheduleData = scheduleResource.Data;
                // Each schedule is handled in its own try, so one bad entry is logged and skipped
                // instead of failing the whole list.
                try
                {
                    var scheduleCopy = await GetAndMergeWithLocalCopy(scheduleData).ConfigureAwait(false);
                    result.Add(scheduleCopy);
                }
                catch (Exception exception)
                {
                    LogWarning($"Failed to retrieve job schedule {scheduleData.ScheduleName} for runbook {scheduleData.RunbookName}. {exception.Message}");
                }
            }

            return result;
        }

        /// <summary>
        /// Throwing here means the base MergeWithDataFromAzure cannot be used with this client.
        /// </summary>
        protected override JobSchedule CreateLocalCopy(string name)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The base Update wraps this NotSupportedException in CloudOperationException.
        /// </summary>
        protected override Task<JobSchedule> UpdateCore(JobSchedule source)
        {
            throw new NotSupportedException();
        }

        private JobSchedule MergeWithLocalCopy(AutomationJobScheduleData resourceData)
        {
            Guid scheduleId = resourceData.JobScheduleId ?? throw InvalidJobScheduleId();

            // An existing local copy is returned without merging Azure data. Otherwise a new
            // JobSchedule under Parent.Id is filled from the Azure data.
            return GetLocalCopy(scheduleId) ?? new JobSchedule(scheduleId, Parent.Id).MergeWithDataFromAzure(resourceData);
        }

        private async Task<JobSchedule> GetAndMergeWithLocalCopy(AutomationJobScheduleData resourceData)
        {
            Guid scheduleId = resourceData.JobScheduleId ?? throw InvalidJobScheduleId();

            // Only schedules with no local copy cost another Azure call. The "D" format gives the
            // hyphenated GUID text that GetCore parses back.
            return GetLocalCopy(scheduleId) ?? await Get(scheduleId.ToString("D")).ConfigureAwait(false);
        }

        private static Exception InvalidJobScheduleId()
        {
            return new CloudOperationException("The Azure job schedule data does not have a valid schedule ID");
        }

    }
}
