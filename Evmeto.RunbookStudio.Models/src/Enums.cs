using System;
using System.ComponentModel;
using System.Linq;

namespace Evmeto.RunbookStudio.Models
{
    public enum LinkType
    {
        Pipeline,
        Sequence
    }

    public enum LogicalOperator
    {
        [Description("And")]
        And,

        [Description("Or")]
        Or
    }

    /// <summary>
    /// Flags, so relations can be combined: EqualTo | NotEqualTo is 6. Bit 0 (value 1) is unused
    /// and there is no zero member, so an empty set has no name.
    /// </summary>
    [Flags]
    public enum Relations
    {
        EqualTo     = 1 << 1, // 2
        NotEqualTo  = 1 << 2, // 4
        LessThan    = 1 << 3, // 8
        LessThanOrEqualTo = 1 << 4, // 16
        GreaterThan = 1 << 5, // 32
        GreaterThanOrEqualTo  = 1 << 6,
        Before      = 1 << 7,
        After       = 1 << 8,
        Matches     = 1 << 9,  // 512
        DoesNotMatch  = 1 << 10,
        StartsWith  = 1 << 11,
        EndsWith    = 1 << 12,
        Contains    = 1 << 13,
        DoesNotContain = 1 << 14,
        IsEmpty     = 1 << 15,
        IsNotEmpty  = 1 << 16,
        IsNull      = 1 << 17,
        IsNotNull   = 1 << 18,
        Like        = 1 << 19,
        NotLike     = 1 << 20,
        IsOneOf     = 1 << 21,
        /// <summary>
        /// Bits up to 1 &lt;&lt; 30 are still free for new members without reaching the int sign
        /// bit.
        /// </summary>
        IsNotOneOf  = 1 << 22
    }
    
    public enum LinkStyle
    {
        RightAngle,
        Straight
    }

    public enum LinkStreamType
    {
        Output,
        Error,
    }

    public enum RetryDataType
    {
        [Description("Number of attempts")]
        NumberOfAttempts,

        [Description("Total Duration")]
        TotalDuration,

        [Description("Output Count")]
        OutputCount
    }

    public enum RunbookState
    {
        Unknown,
        New,
        Edit,
        Published,

        /// <summary>
        /// Runbooks the service itself keeps in the account; they are not copied between accounts.
        /// </summary>
        System
    }

    /// <summary>
    /// Unknown is 0 and so the default for an unset field; add new types at the end, because
    /// inserting one shifts every later value.
    /// </summary>
    public enum RunbookType
    {
        Unknown,

        /// <summary>
        /// Runbooks created outside the graphical designer
        /// </summary>
        Script,

        /// <summary>
        /// Graphical runbooks created with the graphical designer
        /// </summary>
        Graph,

        PowerShellWorkflow,
        PowerShell,

        GraphPowerShellWorkflow,
        GraphPowerShell,

        Python2,
        Python3,
        PowerShell7
    }

    /// <summary>
    /// The values are explicit and not consecutive. Detailed contains every bit of Basic (9 =
    /// 1001b, 15 = 1111b), so compare by value, not by ordinal position.
    /// </summary>
    public enum LogActivityTrace :int
    {
        None = 0,
        Basic = 9,
        Detailed = 15
    }

    /// <summary>
    /// Enum structure for streams to integrate with Azure Automation
    /// </summary>
    public enum JobStreamType
    {
        /// <summary>
        /// Progress stream
        /// </summary>
        Progress,

        /// <summary>
        /// Output stream
        /// </summary>
        Output,

        /// <summary>
        /// Warning stream
        /// </summary>
        Warning,

        /// <summary>
        /// Error stream
        /// </summary>
        Error,

        /// <summary>
        /// Debug stream
        /// </summary>
        Debug,

        /// <summary>
        /// Verbose stream
        /// </summary>
        Verbose,

        /// <summary>
        /// Any stream
        /// </summary>
        Any = 6,

        /// <summary>
        /// Notes the program itself writes among a job's streams, such as the test job's status
        /// </summary>
        Information
    }

    public enum ScheduleFrequency
    {
        Day,
        Hour,
        Minute,
        Month,
        OneTime,
        Week
    }

    /// <summary>
    /// New, Activating and Submitted all share the description Queued, so mapping a description
    /// back to a member is ambiguous. Submitted is last, with implicit value 13.
    /// </summary>
    public enum JobStatus
    {
        [Description("Queued")]
        New,

        [Description("Queued")]
        Activating,

        Running,
        Completed,
        Failed,
        Stopped,
        Blocked,
        Suspending,
        Suspended,
        Disconnected,
        Stopping,
        Resuming,
        Removing,

        [Description("Queued")]
        Submitted
    }

    public enum JobProvisioningState
    {
        Processing,
        Suspended,
        Succeeded,
        Failed
    }

    public enum SubscriptionState
    {
        Unknown,
        Enabled,
        Warned,
        PastDue,
        Disabled,
        Deleted
    }

    // When adding new statuses, update SyncStatusExtensions in Evmeto.RunbookStudio
    public enum SyncStatus
    {
        /// <summary>
        /// Synchronized is 0, the default for an unset field.
        /// </summary>
        [Description("Available on this device and Azure")]
        Synchronized,

        [Description("Available on this device")]
        CreatedOnPrem,

        [Description("Modified on this device")]
        ModifiedOnPrem,

        [Description("Deleted on this device")]
        DeletedOnPrem,

        [Description("Modified in Azure")]
        ModifiedInCloud,

        [Description("Edited on this device and Azure. Please resolve.")]
        UpdateConflict,

        [Description("Modified on this device and deleted in Azure. Please resolve.")]
        DeletedInCloudConflict,

        [Description("Deleted on this device and modified in Azure. Please resolve.")]
        DeletedOnPremConflict,

        [Description("Failed to upload resource to Azure.")]
        UploadError,

        [Description("Failed to download resource from Azure")]
        DownloadError,

        [Description("Synchronizing with Azure")]
        Synchronizing,
    }
}
