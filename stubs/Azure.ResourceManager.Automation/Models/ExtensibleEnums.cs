// Stand-in for Azure.ResourceManager.Automation.Models' string-valued enumerations (AutomationRunbookType,
// RunbookState, JobProvisioningState, AutomationJobStatus, AutomationJobStreamType, AutomationDayOfWeek,
// AutomationScheduleFrequency): a value is its name, compared without regard to case.
using System;

namespace Azure.ResourceManager.Automation.Models
{
    public readonly struct AutomationRunbookType : IEquatable<AutomationRunbookType>
    {
        private readonly string _value;

        /// <summary>
        /// Null is accepted here, including through the implicit conversion from string, and gives
        /// a value whose ToString is null and whose hash code is 0; the SDK's constructor throws
        /// ArgumentNullException for null.
        /// </summary>
        public AutomationRunbookType(string value) { _value = value; }

        public static AutomationRunbookType Graph { get; } = new AutomationRunbookType("Graph");
        public static AutomationRunbookType Script { get; } = new AutomationRunbookType("Script");
        public static AutomationRunbookType PowerShell { get; } = new AutomationRunbookType("PowerShell");
        public static AutomationRunbookType PowerShellWorkflow { get; } = new AutomationRunbookType("PowerShellWorkflow");
        public static AutomationRunbookType GraphPowerShell { get; } = new AutomationRunbookType("GraphPowerShell");
        public static AutomationRunbookType GraphPowerShellWorkflow { get; } = new AutomationRunbookType("GraphPowerShellWorkflow");
        public static AutomationRunbookType Python2 { get; } = new AutomationRunbookType("Python2");
        public static AutomationRunbookType Python3 { get; } = new AutomationRunbookType("Python3");

        public static bool operator ==(AutomationRunbookType left, AutomationRunbookType right) => left.Equals(right);
        public static bool operator !=(AutomationRunbookType left, AutomationRunbookType right) => !left.Equals(right);
        public static implicit operator AutomationRunbookType(string value) => new AutomationRunbookType(value);
        public bool Equals(AutomationRunbookType other) => string.Equals(_value, other._value, StringComparison.OrdinalIgnoreCase);
        public override bool Equals(object obj) => obj is AutomationRunbookType other && Equals(other);
        public override int GetHashCode() => _value == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(_value);
        public override string ToString() => _value;
    }

    public readonly struct RunbookState : IEquatable<RunbookState>
    {
        private readonly string _value;

        /// <summary>
        /// A null value is stored here without a check, whereas the SDK throws
        /// ArgumentNullException; such a value equals only another null-valued RunbookState,
        /// including default(RunbookState).
        /// </summary>
        public RunbookState(string value) { _value = value; }

        public static RunbookState New { get; } = new RunbookState("New");
        public static RunbookState Edit { get; } = new RunbookState("Edit");
        public static RunbookState Published { get; } = new RunbookState("Published");

        public static bool operator ==(RunbookState left, RunbookState right) => left.Equals(right);
        public static bool operator !=(RunbookState left, RunbookState right) => !left.Equals(right);
        public static implicit operator RunbookState(string value) => new RunbookState(value);
        public bool Equals(RunbookState other) => string.Equals(_value, other._value, StringComparison.OrdinalIgnoreCase);
        public override bool Equals(object obj) => obj is RunbookState other && Equals(other);
        public override int GetHashCode() => _value == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(_value);
        public override string ToString() => _value;
    }

    public readonly struct JobProvisioningState : IEquatable<JobProvisioningState>
    {
        private readonly string _value;

        /// <summary>
        /// A null value passes here unchecked; the SDK's constructor throws ArgumentNullException
        /// for it.
        /// </summary>
        public JobProvisioningState(string value) { _value = value; }

        public static JobProvisioningState Failed { get; } = new JobProvisioningState("Failed");
        public static JobProvisioningState Succeeded { get; } = new JobProvisioningState("Succeeded");
        public static JobProvisioningState Suspended { get; } = new JobProvisioningState("Suspended");
        public static JobProvisioningState Processing { get; } = new JobProvisioningState("Processing");

        public static bool operator ==(JobProvisioningState left, JobProvisioningState right) => left.Equals(right);
        public static bool operator !=(JobProvisioningState left, JobProvisioningState right) => !left.Equals(right);
        public static implicit operator JobProvisioningState(string value) => new JobProvisioningState(value);
        public bool Equals(JobProvisioningState other) => string.Equals(_value, other._value, StringComparison.OrdinalIgnoreCase);
        public override bool Equals(object obj) => obj is JobProvisioningState other && Equals(other);
        public override int GetHashCode() => _value == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(_value);
        public override string ToString() => _value;
    }

    public readonly struct AutomationJobStatus : IEquatable<AutomationJobStatus>
    {
        private readonly string _value;

        /// <summary>
        /// There is no null check here, so new AutomationJobStatus(null) or a null string converted
        /// implicitly succeeds, while the SDK throws ArgumentNullException.
        /// </summary>
        public AutomationJobStatus(string value) { _value = value; }

        public static AutomationJobStatus New { get; } = new AutomationJobStatus("New");
        public static AutomationJobStatus Activating { get; } = new AutomationJobStatus("Activating");
        public static AutomationJobStatus Running { get; } = new AutomationJobStatus("Running");
        public static AutomationJobStatus Completed { get; } = new AutomationJobStatus("Completed");
        public static AutomationJobStatus Failed { get; } = new AutomationJobStatus("Failed");
        public static AutomationJobStatus Stopped { get; } = new AutomationJobStatus("Stopped");
        public static AutomationJobStatus Blocked { get; } = new AutomationJobStatus("Blocked");
        public static AutomationJobStatus Suspended { get; } = new AutomationJobStatus("Suspended");
        public static AutomationJobStatus Disconnected { get; } = new AutomationJobStatus("Disconnected");
        public static AutomationJobStatus Suspending { get; } = new AutomationJobStatus("Suspending");
        public static AutomationJobStatus Stopping { get; } = new AutomationJobStatus("Stopping");
        public static AutomationJobStatus Resuming { get; } = new AutomationJobStatus("Resuming");
        public static AutomationJobStatus Removing { get; } = new AutomationJobStatus("Removing");

        public static bool operator ==(AutomationJobStatus left, AutomationJobStatus right) => left.Equals(right);
        public static bool operator !=(AutomationJobStatus left, AutomationJobStatus right) => !left.Equals(right);
        public static implicit operator AutomationJobStatus(string value) => new AutomationJobStatus(value);
        public bool Equals(AutomationJobStatus other) => string.Equals(_value, other._value, StringComparison.OrdinalIgnoreCase);
        public override bool Equals(object obj) => obj is AutomationJobStatus other && Equals(other);
        public override int GetHashCode() => _value == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(_value);
        public override string ToString() => _value;
    }

    public readonly struct AutomationJobStreamType : IEquatable<AutomationJobStreamType>
    {
        private readonly string _value;

        /// <summary>
        /// Null is stored as given here; the SDK rejects it with ArgumentNullException.
        /// </summary>
        public AutomationJobStreamType(string value) { _value = value; }

        public static AutomationJobStreamType Progress { get; } = new AutomationJobStreamType("Progress");
        public static AutomationJobStreamType Output { get; } = new AutomationJobStreamType("Output");
        public static AutomationJobStreamType Warning { get; } = new AutomationJobStreamType("Warning");
        public static AutomationJobStreamType Error { get; } = new AutomationJobStreamType("Error");
        public static AutomationJobStreamType Debug { get; } = new AutomationJobStreamType("Debug");
        public static AutomationJobStreamType Verbose { get; } = new AutomationJobStreamType("Verbose");
        public static AutomationJobStreamType Any { get; } = new AutomationJobStreamType("Any");

        public static bool operator ==(AutomationJobStreamType left, AutomationJobStreamType right) => left.Equals(right);
        public static bool operator !=(AutomationJobStreamType left, AutomationJobStreamType right) => !left.Equals(right);
        public static implicit operator AutomationJobStreamType(string value) => new AutomationJobStreamType(value);
        public bool Equals(AutomationJobStreamType other) => string.Equals(_value, other._value, StringComparison.OrdinalIgnoreCase);
        public override bool Equals(object obj) => obj is AutomationJobStreamType other && Equals(other);
        public override int GetHashCode() => _value == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(_value);
        public override string ToString() => _value;
    }

    public readonly struct AutomationDayOfWeek : IEquatable<AutomationDayOfWeek>
    {
        private readonly string _value;

        /// <summary>
        /// Null is taken without complaint here, unlike the SDK, which throws
        /// ArgumentNullException.
        /// </summary>
        public AutomationDayOfWeek(string value) { _value = value; }

        public static AutomationDayOfWeek Monday { get; } = new AutomationDayOfWeek("Monday");
        public static AutomationDayOfWeek Tuesday { get; } = new AutomationDayOfWeek("Tuesday");
        public static AutomationDayOfWeek Wednesday { get; } = new AutomationDayOfWeek("Wednesday");
        public static AutomationDayOfWeek Thursday { get; } = new AutomationDayOfWeek("Thursday");
        public static AutomationDayOfWeek Friday { get; } = new AutomationDayOfWeek("Friday");
        public static AutomationDayOfWeek Saturday { get; } = new AutomationDayOfWeek("Saturday");
        public static AutomationDayOfWeek Sunday { get; } = new AutomationDayOfWeek("Sunday");

        public static bool operator ==(AutomationDayOfWeek left, AutomationDayOfWeek right) => left.Equals(right);
        public static bool operator !=(AutomationDayOfWeek left, AutomationDayOfWeek right) => !left.Equals(right);
        public static implicit operator AutomationDayOfWeek(string value) => new AutomationDayOfWeek(value);
        public bool Equals(AutomationDayOfWeek other) => string.Equals(_value, other._value, StringComparison.OrdinalIgnoreCase);
        public override bool Equals(object obj) => obj is AutomationDayOfWeek other && Equals(other);
        public override int GetHashCode() => _value == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(_value);
        public override string ToString() => _value;
    }

    public readonly struct AutomationScheduleFrequency : IEquatable<AutomationScheduleFrequency>
    {
        private readonly string _value;

        /// <summary>
        /// A null value is kept as is here; the SDK's constructor throws ArgumentNullException for
        /// null.
        /// </summary>
        public AutomationScheduleFrequency(string value) { _value = value; }

        public static AutomationScheduleFrequency OneTime { get; } = new AutomationScheduleFrequency("OneTime");
        public static AutomationScheduleFrequency Day { get; } = new AutomationScheduleFrequency("Day");
        public static AutomationScheduleFrequency Hour { get; } = new AutomationScheduleFrequency("Hour");
        public static AutomationScheduleFrequency Week { get; } = new AutomationScheduleFrequency("Week");
        public static AutomationScheduleFrequency Month { get; } = new AutomationScheduleFrequency("Month");
        public static AutomationScheduleFrequency Minute { get; } = new AutomationScheduleFrequency("Minute");

        public static bool operator ==(AutomationScheduleFrequency left, AutomationScheduleFrequency right) => left.Equals(right);
        public static bool operator !=(AutomationScheduleFrequency left, AutomationScheduleFrequency right) => !left.Equals(right);
        public static implicit operator AutomationScheduleFrequency(string value) => new AutomationScheduleFrequency(value);
        public bool Equals(AutomationScheduleFrequency other) => string.Equals(_value, other._value, StringComparison.OrdinalIgnoreCase);
        public override bool Equals(object obj) => obj is AutomationScheduleFrequency other && Equals(other);
        public override int GetHashCode() => _value == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(_value);
        public override string ToString() => _value;
    }
}
