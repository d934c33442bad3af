/*
 * Follows the SyncStatus of cloud resources through on-premises edits, removal and
 * synchronization, and checks how the status helpers classify errors and conflicts. A new resource
 * stays CreatedOnPrem through edits until MarkAsSynchronized. A synchronized resource becomes
 * ModifiedOnPrem and then DeletedOnPrem, and once deleted it is neither valid nor available. The
 * copy constructor of RunbookAsset yields a new resource with its own Id, draft parameters,
 * content and tags.
 */
using System;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Extensions;
using Xunit;

namespace EvmetoRunbookStudio.Tests.Models
{
    public class CloudResourceSyncTests
    {
        private static readonly Guid AccountId = Guid.NewGuid();

        [Fact]
        public void ANewResourceStaysCreatedOnPremisesUntilSynchronized()
        {
            var variable = new VariableAsset("Threshold", AccountId) { Value = "5" };
            Assert.Equal(SyncStatus.CreatedOnPrem, variable.SyncStatus);

            variable.MarkAsModifiedOnPrem();
            // Editing a resource that has not yet been synchronized keeps CreatedOnPrem, and
            // IsChangedOnPrem is still true for it.
            Assert.Equal(SyncStatus.CreatedOnPrem, variable.SyncStatus);
            Assert.True(variable.SyncStatus.IsChangedOnPrem());

            variable.MarkAsSynchronized();
            Assert.Equal(SyncStatus.Synchronized, variable.SyncStatus);
            Assert.False(variable.SyncStatus.IsChangedOnPrem());
        }

        [Fact]
        public void ASynchronizedResourceIsModifiedThenDeletedOnPremises()
        {
            // MarkAsSynchronized returns the resource, so the call is chained after the
            // constructor.
            var schedule = new ScheduleAsset("Nightly", AccountId).MarkAsSynchronized();

            schedule.MarkAsModifiedOnPrem();
            Assert.Equal(SyncStatus.ModifiedOnPrem, schedule.SyncStatus);
            Assert.True(schedule.SyncStatus.IsValid());
            Assert.True(schedule.IsAvailable());

            schedule.MarkAsRemovedOnPremises();
            Assert.Equal(SyncStatus.DeletedOnPrem, schedule.SyncStatus);
            Assert.True(schedule.SyncStatus.IsChangedOnPrem());
            Assert.False(schedule.SyncStatus.IsValid());
            Assert.False(schedule.IsAvailable());
        }

        /// <summary>
        /// Error statuses are neither conflicts nor valid, and conflicts are not errors.
        /// ModifiedInCloud is neither, so it stays valid.
        /// </summary>
        [Theory]
        [InlineData(SyncStatus.UploadError, true, false)]
        [InlineData(SyncStatus.DownloadError, true, false)]
        [InlineData(SyncStatus.UpdateConflict, false, true)]
        [InlineData(SyncStatus.DeletedOnPremConflict, false, true)]
        [InlineData(SyncStatus.ModifiedInCloud, false, false)]
        public void ErrorsAndConflictsAreNotValid(SyncStatus status, bool error, bool conflict)
        {
            Assert.Equal(error, status.IsError());
            Assert.Equal(conflict, status.IsConflict());
            Assert.Equal(!error && !conflict, status.IsValid());
        }

        [Fact]
        public void ACopyIsANewResourceWithItsOwnParts()
        {
            var runbook = new RunbookAsset("Deploy", AccountId) { RunbookType = RunbookType.GraphPowerShell }.MarkAsSynchronized();
            runbook.Draft.Content = "draft";
            runbook.Draft.Parameters.Add(new Parameter("Target"));
            runbook.Tags["env"] = "test";

            // The copy's parameter, content and tags are edited, and the asserts show the source
            // keeps its values, so these parts are not shared.
            var copy = new RunbookAsset(runbook);
            copy.Draft.Parameters[0].IsRequired = true;
            copy.Draft.Content.Value = "changed";
            copy.Tags["env"] = "prod";

            Assert.NotEqual(runbook.Id, copy.Id);
            // A copy starts as CreatedOnPrem even though its source was synchronized.
            Assert.Equal(SyncStatus.CreatedOnPrem, copy.SyncStatus);
            Assert.Equal(RunbookType.GraphPowerShell, copy.RunbookType);
            Assert.False(runbook.Draft.Parameters[0].IsRequired);
            // The content is set as text and read back with Load, and the copy's change to
            // Content.Value does not reach it.
            Assert.Equal("draft", runbook.Draft.Content.Load());
            Assert.Equal("test", runbook.Tags["env"]);
        }
    }
}
