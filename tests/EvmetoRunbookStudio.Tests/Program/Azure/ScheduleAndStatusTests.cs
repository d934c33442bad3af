/*
 * Checks two rules: the weekly schedule built from ticked day checkboxes, and the single status a
 * cloud tree node shows for a set of resources. The weekly test ticks days out of order, reads
 * back the schedule, then rebuilds a view model from that schedule. The status test merges small
 * sets of resource states into one.
 */
using System;
using System.Linq;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using Xunit;

namespace EvmetoRunbookStudio.Tests.Program.Azure
{
    // A17 (schedules: the weekly rule; MonthlyScheduleViewModel's BindTo needs WPF converters) and A3 (the cloud tree's status merge).
    public class ScheduleAndStatusTests
    {
        [Fact]
        public void WeeklyScheduleTakesTheTickedDaysInWeekOrder()
        {
            var weekly = new WeeklyScheduleViewModel();
            // Friday is ticked before Monday, so the assertion below shows WeekDays follows week
            // order and not the order of ticking.
            weekly.Friday = true;
            weekly.Monday = true;

            Assert.Equal(AdvancedScheduleType.Weekly, weekly.Schedule.ScheduleType);
            Assert.Equal(new[] { DayOfWeek.Monday, DayOfWeek.Friday }, weekly.Schedule.WeekDays.ToArray());

            // Building a view model from an existing schedule ticks exactly the stored days, so
            // Sunday stays unticked.
            var reopened = new WeeklyScheduleViewModel(weekly.Schedule);
            Assert.True(reopened.Monday && reopened.Friday && !reopened.Sunday);
        }

        [Fact]
        public void TreeStatusShowsTheMostSevereOfItsResources()
        {
            var account = Guid.NewGuid();
            CloudResource With(SyncStatus status) => new VariableAsset("v" + status, account) { SyncStatus = status };

            // An empty set of resources counts as synchronized.
            Assert.Equal(SyncStatus.Synchronized, Enumerable.Empty<CloudResource>().ResourceStatus());
            // The expected result need not be one of the inputs: a local delete shows as
            // ModifiedOnPrem, a cloud-delete conflict as UpdateConflict, and a download error as
            // UploadError.
            Assert.Equal(SyncStatus.ModifiedOnPrem, new[] { With(SyncStatus.Synchronized), With(SyncStatus.DeletedOnPrem) }.ResourceStatus());
            Assert.Equal(SyncStatus.UpdateConflict, new[] { With(SyncStatus.CreatedOnPrem), With(SyncStatus.DeletedInCloudConflict) }.ResourceStatus());
            Assert.Equal(SyncStatus.UploadError, new[] { With(SyncStatus.UpdateConflict), With(SyncStatus.DownloadError) }.ResourceStatus());
        }
    }
}
