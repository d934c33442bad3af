/*
 * Builds the user-facing exceptions for common lookup failures and returns them instead of
 * throwing, so the caller decides where to throw. Parameter-set errors become
 * RunbookStudioDiscoveryException, a missing module becomes PowerShellCommandNotFoundException,
 * and a missing connection becomes SmartConnectionNotFoundException. A missing runbook file or
 * dependency becomes InvalidRunbookException. A missing connection type becomes a plain
 * InvalidOperationException, outside the RunbookStudioException family.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Evmeto.RunbookStudio.Common.Exceptions
{
    public static class ExceptionFactory
    {
        public static Exception PowerShellParameterSetNotDefined(string activityName)
        {
            string exceptionMessage = $"You must select a parameter set for the '{activityName}' activity.";
            return new RunbookStudioDiscoveryException(exceptionMessage);
        }

        public static Exception PowerShellParameterSetNotFound(string activityName, string parameterSetName)
        {
            string exceptionMessage =
                $"The parameter set '{parameterSetName}' is not a valid selection for the '{activityName}' activity.";
            return new RunbookStudioDiscoveryException(exceptionMessage);
        }

        public static Exception PowerShellModuleNotFoundException(string moduleName)
        {
            string exceptionMessage =
                $"The PowerShell module {moduleName} could not be found. Please ensure that it has been correctly installed.";
            return new PowerShellCommandNotFoundException(exceptionMessage);
        }

        public static Exception ConnectionNotFoundException(string connectionName)
        {
            Guid connectionId;
            // The wording depends on whether the argument parses as a GUID: a parsable GUID is
            // reported as a connection id, and anything else, including null, is reported as a
            // name.
            bool isGuid = Guid.TryParse(connectionName, out connectionId);

            string exceptionMessage = isGuid
                ? $"Cound not find the connection with id '{connectionName}'."
                : $"Could not find a connection with name '{connectionName}'.";

            return new SmartConnectionNotFoundException(exceptionMessage);
        }

        public static Exception ConnectionTypeNotFoundException(string name)
        {
            string message =
                $"The connection type {name} could not be found. Please verify that the integration module has been installed correctly.";
            return new InvalidOperationException(message);
        }

        public static Exception RunbookFileNotFoundException(string filePath)
        {
            string message = $"Sorry, we could not find your file. Was it moved, renamed or deleted? ({filePath})";
            return new InvalidRunbookException(message);
        }

        public static Exception RunbookDependencyNotFoundException(IEnumerable<string> modules)
        {
            // The lambda captures the counter and advances it once per element while string.Join
            // enumerates, so modules A and B give the lines "1. A" and "2. B"; an empty sequence
            // gives an empty list.
            int index = 1;
            string list =
                string.Join(Environment.NewLine, modules.Select(x => string.Format("{0}. {1}", index++, x)));

            var stringBuilder =
                new StringBuilder("The following integration modules were not found and must be installed before you can open the runbook:");

            // The two AppendLine calls end the heading and leave one blank line before the
            // numbered list.
            stringBuilder.AppendLine().AppendLine().Append(list);

            return new InvalidRunbookException(stringBuilder.ToString());
        }
    }
}
