/*
 * Decides which job controls apply to a JobStatus.
 */
namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// Extensions for <see cref="JobStatus"/>
    /// </summary>
    public static class JobStatusExtensions
    {
        /// <summary>
        /// Only Blocked, Running and Suspended can be stopped; every other status returns false.
        /// </summary>
        public static bool CanStop(this JobStatus value)
        {
            switch (value)
            {
                case JobStatus.Blocked:
                case JobStatus.Running:
                case JobStatus.Suspended:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Suspend and resume form a pair: suspend only from Running, resume only from Suspended.
        /// </summary>
        public static bool CanSuspend(this JobStatus value)
        {
            return value == JobStatus.Running;
        }

        public static bool CanResume(this JobStatus value)
        {
            return value == JobStatus.Suspended;
        }

        /// <summary>
        /// Completed, Failed and Stopped count as finished. None of them is accepted by CanStop, so
        /// no status passes both checks.
        /// </summary>
        public static bool IsStopped(this JobStatus value)
        {
            switch (value)
            {
                case JobStatus.Completed:
                case JobStatus.Failed:
                case JobStatus.Stopped:
                    return true;

                default:
                    return false;
            }
        }
    }
}
