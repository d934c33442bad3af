/*
 * Converts graph-runbook model objects from the Azure.GraphRunbook.Model namespace into the
 * studio's own model types: conditions, link and stream types, invoke-runbook activity types,
 * parameter sets and parameters. Each extension method builds a new target object and copies
 * fields across, negating the source's Optional flag to get IsRequired. Most converters reject a
 * null source through EnsureThat, while the condition converter turns null into an empty, disabled
 * expression.
 */
using System.Collections.Generic;
using System.Linq;
using EnsureThat;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Common.Extensions;

namespace Evmeto.RunbookStudio.Serialization
{
    /// <summary>
    /// Extension methods to convert from Azure runbook objects to on-prem runbook objects.
    /// </summary>
    public static class CloudToOnPremisesRunbookMixins
    {
        /// <summary>
        /// A null condition gives an empty Expression and IsEnabled false, because null?.Mode
        /// compares unequal to Enabled; any mode other than Enabled is also false.
        /// </summary>
        public static ConditionalExpression Convert(this Azure.GraphRunbook.Model.Condition value)
        {
            return new ConditionalExpression()
            {
                Expression = value?.Expression ?? string.Empty,
                IsEnabled = value?.Mode == Azure.GraphRunbook.Model.ConditionMode.Enabled
            };
        }

        public static LinkType Convert(this Azure.GraphRunbook.Model.ExecutableView.LinkType source)
        {
            // Pipeline maps to Pipeline; every other cloud link type becomes Sequence.
            return source == Azure.GraphRunbook.Model.ExecutableView.LinkType.Pipeline
                ? LinkType.Pipeline
                : LinkType.Sequence;
        }

        public static LinkStreamType Convert(this Azure.GraphRunbook.Model.ExecutableView.LinkStreamType value)
        {
            // Output maps to Output; every other stream type becomes Error.
            return value == Azure.GraphRunbook.Model.ExecutableView.LinkStreamType.Output
                ? LinkStreamType.Output
                : LinkStreamType.Error;
        }

        public static InvokeRunbookActivityType Convert(this Azure.GraphRunbook.Model.InvokeRunbookActivityType source)
        {
            EnsureArg.IsNotNull(source, nameof(source));

            var activityType = new InvokeRunbookActivityType(source.CommandName);
            // Only the first input parameter set is read, and any further sets are dropped. A null
            // or empty set list, or null Parameters, leaves the type's parameter list as the
            // constructor made it. This matches the single "Default" set that the on-prem
            // converter writes for invoke-runbook types.
            var parameters = source.InputParameterSets?.FirstOrDefault()?.Parameters?.Select(ConvertParameter);
            if (parameters != null)
            {
                activityType.Parameters.AddRange(parameters);
            }
            return activityType;
        }

        /// <summary>
        /// Each element goes through the ParameterSet overload below, so a null element fails its
        /// argument check.
        /// </summary>
        public static ICollection<ParameterSet> Convert(this IEnumerable<Azure.GraphRunbook.Model.ParameterSet> source)
        {
            return source.Select(Convert).ToList();
        }

        public static ParameterSet Convert(this Azure.GraphRunbook.Model.ParameterSet source)
        {
            EnsureArg.IsNotNull(source, nameof(source));

            return new ParameterSet(source.Name)
            {
                OutputTypeName = source.OutputTypeName,
                Parameters = source.Parameters.Select(Convert).ToList()
            };
        }

        /// <summary>
        /// The source Name's string form becomes the parameter's identifier.
        /// </summary>
        public static Parameter Convert(this Azure.GraphRunbook.Model.Parameter source)
        {
            EnsureArg.IsNotNull(source, nameof(source));

            return new Parameter(source.Name.ToString())
            {
                DefaultValue = source.DefaultValue,
                Description = source.Description,
                IsRequired = !source.Optional,
                TypeName = source.TypeName
            };
        }

        /// <summary>
        /// Same mapping as the Convert overload above; used as the method group when copying
        /// invoke-runbook parameters.
        /// </summary>
        public static Parameter ConvertParameter(this Azure.GraphRunbook.Model.Parameter value)
        {
            Ensure.Any.IsNotNull(value, nameof(value));

            return new Parameter(value.Name.ToString())
            {
                DefaultValue = value.DefaultValue,
                Description = value.Description,
                IsRequired = !value.Optional,
                TypeName = value.TypeName
            };
        }

        public static Models.RunbookParameter ToRunbookParameter(this Azure.GraphRunbook.Model.Parameter source)
        {
            EnsureArg.IsNotNull(source, nameof(source));

            // The string cast picks the string-taking constructor; Name is then set from the
            // source afterwards.
            return new Models.RunbookParameter((string)null)
            {
                Name = source.Name.ToString(),
                DefaultValue = source.DefaultValue,
                IsRequired = !source.Optional,
                TypeName = source.TypeName,
                Description = source.Description
            };
        }
    }
}
