/*
 * Helpers for reading PowerShell command metadata: they recognise activities from the
 * Orchestrator.AssetManagement.Cmdlets module, tell common parameters apart from command-specific
 * ones, and look up a parameter set by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EnsureThat;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Extensions;

public static class PowerShellExtensions
{
    /// <summary>
    /// List.Contains matches these case-sensitively, so a parameter Id must use exactly this casing
    /// to count as common.
    /// </summary>
    private static readonly List<string> CommonParameterNames = new()
    {
        "Debug",
        "ErrorAction",
        "ErrorVariable",
        "InformationVariable",
        "InformationAction",
        "OutVariable",
        "OutBuffer",
        "PipelineVariable",
        "Verbose",
        "WarningAction",
        "WarningVariable",
        "WriteInformation"
    };

    public static bool IsOrchestratorAssetManagementActivity(this CommandActivityType activityType)
    {
        EnsureArg.IsNotNull(activityType, nameof(activityType));
        return activityType.ModuleName.Equals("Orchestrator.AssetManagement.Cmdlets", StringComparison.OrdinalIgnoreCase);
    }

    public static bool IsCommonParameter(this Models.Parameter parameterInfo)
    {
        Ensure.Any.IsNotNull(parameterInfo, nameof(parameterInfo));

        return CommonParameterNames.Contains(parameterInfo.Id);
    }

    public static ParameterSet GetParameterSet(this IEnumerable<ParameterSet> parameterSets, string name)
    {
        Ensure.Any.IsNotNull(parameterSets, nameof(parameterSets));
        Ensure.String.IsNotNullOrEmpty(name, nameof(name));

        foreach (var parameterSet in parameterSets)
        {
            if (parameterSet.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                return parameterSet;
            }

            // A set named __AllParameterSets answers a request for Default, in any casing. The
            // loop returns the first match in sequence order, so an exactly named set listed after
            // it is never reached.
            if (parameterSet.Name.Equals("__AllParameterSets", StringComparison.InvariantCultureIgnoreCase) &&
                name.Equals("Default", StringComparison.InvariantCultureIgnoreCase))
            {
                return parameterSet;
            }
        }

        return null;
    }
}
