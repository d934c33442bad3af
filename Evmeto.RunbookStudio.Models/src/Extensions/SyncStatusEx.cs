namespace Evmeto.RunbookStudio.Models.Extensions
{
    /// <summary>
    /// Groups the <see cref="SyncStatus"/> values; a new status must be placed in these groups.
    /// </summary>
    public static class SyncStatusEx
    {
        /// <summary>
        /// Checks if the last upload or download failed.
        /// </summary>
        public static bool IsError(this SyncStatus value)
        {
            return value == SyncStatus.UploadError || value == SyncStatus.DownloadError;
        }

        /// <summary>
        /// Checks if the resource changed on this device and in the cloud, so the user must resolve it.
        /// </summary>
        public static bool IsConflict(this SyncStatus value)
        {
            return value == SyncStatus.UpdateConflict
                || value == SyncStatus.DeletedInCloudConflict
                || value == SyncStatus.DeletedOnPremConflict;
        }

        /// <summary>
        /// Checks if the resource was created, modified or deleted on this device and not yet uploaded.
        /// </summary>
        public static bool IsChangedOnPrem(this SyncStatus value)
        {
            return value == SyncStatus.CreatedOnPrem
                || value == SyncStatus.ModifiedOnPrem
                || value == SyncStatus.DeletedOnPrem;
        }

        /// <summary>
        /// Checks if the resource can be worked on: it is neither in error, in conflict, deleted on
        /// this device nor being synchronized.
        /// </summary>
        public static bool IsValid(this SyncStatus value)
        {
            return !value.IsError()
                && !value.IsConflict()
                && value != SyncStatus.DeletedOnPrem
                && value != SyncStatus.Synchronizing;
        }
    }
}
