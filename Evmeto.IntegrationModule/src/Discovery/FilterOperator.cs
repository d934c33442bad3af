using System;

namespace Evmeto.IntegrationModule.Discovery
{
    /// <summary>
    /// The operators a filter offers; flags, with the bit values of the runbook model's filter relations.
    /// </summary>
    [Flags]
    public enum FilterOperator
    {
        EqualTo = 1 << 1,
        NotEqualTo = 1 << 2,
        LessThan = 1 << 3,
        LessThanOrEqualTo = 1 << 4,
        GreaterThan = 1 << 5,
        GreaterThanOrEqualTo = 1 << 6,
        Before = 1 << 7,
        After = 1 << 8,
        Matches = 1 << 9,
        DoesNotMatch = 1 << 10,
        StartsWith = 1 << 11,
        EndsWith = 1 << 12,
        Contains = 1 << 13,
        DoesNotContain = 1 << 14,
        IsEmpty = 1 << 15,
        IsNotEmpty = 1 << 16,
        IsNull = 1 << 17,
        IsNotNull = 1 << 18,
        Like = 1 << 19,
        NotLike = 1 << 20,
        IsOneOf = 1 << 21,
        IsNotOneOf = 1 << 22
    }
}
