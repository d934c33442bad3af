/*
 * Breaks a combined Relations flags value into separate values, yielding each flag it finds in a
 * fixed order. The checks are independent, so any combination of flags can come out, and None
 * yields nothing.
 */
using System.Collections.Generic;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Extensions;

/// <summary>
/// Expand is an iterator, so no flag is tested until the result is enumerated, and each new
/// enumeration runs all the checks again.
/// </summary>
public static class RelationExtensions
{
    /// <summary>
    /// Splits a `MyEnumFlags.Foo|MyEnumFlags.Bar` into an array of `MyEnumFlags.Foo` and `MyEnumFlags.Bar`
    /// </summary>
    public static IEnumerable<Relations> Expand(this Relations relation)
    {
        // A flag is yielded when the input shares any bit with it. For example, if Epg and Webhook
        // are both set, Epg is yielded first, then Webhook.
        if ((relation & Relations.Epg) != Relations.None)
        {
            yield return Relations.Epg;
        }

        if ((relation & Relations.Telemetry) != Relations.None)
        {
            yield return Relations.Telemetry;
        }

        if ((relation & Relations.PublishingQueue) != Relations.None)
        {
            yield return Relations.PublishingQueue;
        }

        if ((relation & Relations.Subscription) != Relations.None)
        {
            yield return Relations.Subscription;
        }

        if ((relation & Relations.Pillar) != Relations.None)
        {
            yield return Relations.Pillar;
        }

        if ((relation & Relations.Variable) != Relations.None)
        {
            yield return Relations.Variable;
        }

        if ((relation & Relations.Procedure) != Relations.None)
        {
            yield return Relations.Procedure;
        }

        if ((relation & Relations.ScheduledTask) != Relations.None)
        {
            yield return Relations.ScheduledTask;
        }

        if ((relation & Relations.Webhook) != Relations.None)
        {
            yield return Relations.Webhook;
        }

        // Yields come in the order of these checks, not in the numeric order of the flags.
        if ((relation & Relations.ActiveDirectoryGroup) != Relations.None)
        {
            yield return Relations.ActiveDirectoryGroup;
        }

        if ((relation & Relations.ActiveDirectoryUser) != Relations.None)
        {
            yield return Relations.ActiveDirectoryUser;
        }

        if ((relation & Relations.ServiceNow) != Relations.None)
        {
            yield return Relations.ServiceNow;
        }

        if ((relation & Relations.SqlAzureWorker) != Relations.None)
        {
            yield return Relations.SqlAzureWorker;
        }

        if ((relation & Relations.AzureAutomationRoleBasedAccessControl) != Relations.None)
        {
            yield return Relations.AzureAutomationRoleBasedAccessControl;
        }

        if ((relation & Relations.Distributor) != Relations.None)
        {
            yield return Relations.Distributor;
        }

        // Integrations and SquidIntegrations are tested separately, so an input holding both
        // yields both.
        if ((relation & Relations.Integrations) != Relations.None)
        {
            yield return Relations.Integrations;
        }

        if ((relation & Relations.SquidIntegrations) != Relations.None)
        {
            yield return Relations.SquidIntegrations;
        }

        if ((relation & Relations.LogAnalytics) != Relations.None)
        {
            yield return Relations.LogAnalytics;
        }

        // Bits that no check here covers produce no output.
        if ((relation & Relations.StreamingLog) != Relations.None)
        {
            yield return Relations.StreamingLog;
        }
    }
}
