using System;
using System.Linq;

using Evmeto.Azure.GraphRunbook.Model;
using Evmeto.Azure.GraphRunbook.Model.ExecutableView;
using Evmeto.Azure.GraphRunbook.Model.Serialization;
using Evmeto.RunbookStudio.Common.Exceptions;
using Evmeto.RunbookStudio.Converters;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;

using EnsureThat;
using IRunbook = Evmeto.RunbookStudio.Models.IRunbook;
using WorkflowScriptActivity = Evmeto.Azure.GraphRunbook.Model.WorkflowScriptActivity;

namespace Evmeto.RunbookStudio.Serialization
{
    /// <summary>
    /// Handles runbook deserialization and serialization. 
    /// </summary>
    public sealed class AzureRunbookSerializer : RunbookSerializerBase
    {
        /// <summary>
        /// Entity id of the activity that may carry an embedded local runbook; matched
        /// case-insensitively in TryDeserializeSmartRunbookComment.
        /// </summary>
        private const string AlertId = "046E5C84-1F3A-4ED8-95D6-557AA15C3827";

        private readonly IDiscoveryService _discoveryService;

        private readonly AzureSerializerOptions _options;

        /// <summary>
        /// Initializes a new instance of the <see cref="AzureRunbookSerializer"/> class.
        /// </summary>
        /// <param name="discoveryService">The discovery service.</param>
        /// <param name="options"> The serializer options</param>
        public AzureRunbookSerializer(IDiscoveryService discoveryService, AzureSerializerOptions options)
        {
            _discoveryService = Ensure.Any.IsNotNull(discoveryService, nameof(discoveryService));
            _options = Ensure.Any.IsNotNull(options, nameof(options));
        }

        /// <summary>
        /// Deserializes a runbook definition into a <see cref="IRunbook"/>.
        /// </summary>
        /// <param name="content">The source (string) containing a runbook definition.</param>
        /// <returns>A <see cref="IRunbook"/> representation of the workflow definition.</returns>
        public override IRunbook Deserialize(string content)
        {
            try
            {
                var runbookContainer = DeserializeRunbookContainer(content);
                var sourceRunbook = DeserializeRunbookDefinition(runbookContainer.RunbookDefinition);
               
                // An embedded runbook takes precedence; when one is found, the graphical
                // conversion and the container's runbook type are not used.
                if (TryDeserializeSmartRunbookComment(sourceRunbook, out var runbook))
                {
                    return runbook;
                }

                var converter = new AzureRunbookConverter(sourceRunbook, _discoveryService)
                {
                    ActivityStrokeColor = _options.ActivityStrokeColor,
                    LinkStrokeColor = _options.LinkStrokeColor
                };
                
                var graphicalRunbook = converter.Convert();
                // A container without a stored type maps to Graph; see GetOnPremRunbookType.
                graphicalRunbook.RunbookType = GetOnPremRunbookType(runbookContainer.RunbookType);

                return graphicalRunbook;
            }
            catch (RunbookSerializationException ex)
            {
                // Only RunbookSerializationException is wrapped; other exceptions, including
                // InvalidOperationException from the type mapping, propagate unchanged.
                throw new RunbookStudioException($"Failed to deserialize the runbook. {ex.Message}");
            }
        }

        /// <summary>
        /// Serializes a runbook into its stored definition.
        /// </summary>
        /// <param name="sourceRunbook">The runbook model to serialize from</param>
        public override string Serialize(IRunbook sourceRunbook)
        {
            Ensure.Any.IsNotNull(sourceRunbook, nameof(sourceRunbook));

            try
            {
                if (sourceRunbook is IGraphicalRunbook graphicalRunbook)
                {
                    // Convert graphical runbook to an Azure runbook object,
                    // then serialize it.

                    var converter = new OnPremRunbookConverter(_discoveryService);
                    var azureRunbook = converter.Convert(graphicalRunbook, _options.Force);
                    var runbookType = GetAzureRunbookType(graphicalRunbook.RunbookType);

                    return Serialize(azureRunbook, runbookType);
                }

                if (sourceRunbook is IScriptedRunbook scriptedRunbook)
                {
                    // A scripted runbook is stored as its raw script text, without an Azure
                    // container.
                    return scriptedRunbook.Script;
                }

                // Runbooks that are neither graphical nor scripted serialize to an empty string.
                return string.Empty;
            }
            catch (RunbookSerializationException ex)
            {
                throw new RunbookStudioException($"Failed to serialize the runbook. {ex.Message}");
            }
        }

        /// <summary>
        /// Deserializes a runbook definition ("runbook container") into a <see cref="RunbookContainer"/>.
        /// </summary>
        /// <param name="content">The source (string) containing a runbook definition.</param>
        /// <returns>A <see cref="RunbookContainer"/> representation of the workflow definition.</returns>
        private static RunbookContainer DeserializeRunbookContainer(string content)
        {
            return Azure.GraphRunbook.Model.Serialization.RunbookSerializer.DeserializeRunbookContainer(content);
        }

        /// <summary>
        /// Deserializes the stored runbook definition into a <see cref="Evmeto.Azure.GraphRunbook.Model.GraphRunbook"/>.
        /// </summary>
        /// <param name="content">The source (string) containing a runbook definition.</param>
        /// <returns>An <see cref="Evmeto.Azure.GraphRunbook.Model.GraphRunbook"/> representation of the workflow definition</returns>
        private static Azure.GraphRunbook.Model.GraphRunbook DeserializeRunbookDefinition(string content)
        {
            return Azure.GraphRunbook.Model.Serialization.RunbookSerializer.Deserialize(content);
        }

        /// <summary>
        /// Translates the runbook type from Evmeto.RunbookStudio to the serializable runbook type.
        /// </summary>
        /// <param name="runbookType">The on-prem runbook type.</param>
        /// <returns>The serializable runbook type.</returns>
        private static Azure.GraphRunbook.Model.Serialization.RunbookType GetAzureRunbookType(Evmeto.RunbookStudio.Models.RunbookType runbookType)
        {
            switch (runbookType)
            {
                // GraphPowerShell is written as itself; the other graphical variants as
                // GraphPowerShellWorkflow.
                case RunbookStudio.Models.RunbookType.GraphPowerShellWorkflow:
                case RunbookStudio.Models.RunbookType.Graph:
                case RunbookStudio.Models.RunbookType.PowerShell:
                    return Azure.GraphRunbook.Model.Serialization.RunbookType.GraphPowerShellWorkflow;
                case RunbookStudio.Models.RunbookType.GraphPowerShell:
                    return Azure.GraphRunbook.Model.Serialization.RunbookType.GraphPowerShell;
                default:
                    throw new InvalidOperationException("Expected a graphical runbook type.");
            }
        }

        /// <summary>
        /// Translates the runbook type from serializable runbook type to the Evmeto.RunbookStudio runbook type.
        /// </summary>
        /// <param name="value">The serializable runbook type; null when none is stored.</param>
        /// <returns>The on-prem runbook type.</returns>
        private static Evmeto.RunbookStudio.Models.RunbookType GetOnPremRunbookType(Azure.GraphRunbook.Model.Serialization.RunbookType? value)
        {
            if (!value.HasValue)
            {
                return RunbookStudio.Models.RunbookType.Graph;
            }

            // The mapping goes by enum member name, so it works only for names that exist in both
            // enums.
            if (Enum.TryParse(value.ToString(), out RunbookStudio.Models.RunbookType result))
            {
                return result;
            }

            throw new InvalidOperationException("Failed to determine runbook type.");
        }

        private static string Serialize(Azure.GraphRunbook.Model.GraphRunbook runbook, Azure.GraphRunbook.Model.Serialization.RunbookType runbookType)
        {
            return Azure.GraphRunbook.Model.Serialization.RunbookSerializer.Serialize(runbook, runbookType);
        }

        /// <summary>
        /// Attempts to extract and deserialize an embedded runbook stored as a serialized comment in the first activity block.
        /// </summary>
        /// <param name="sourceRunbook">The top-level Azure runbook.</param>
        /// <param name="result">The outgoing runbook.</param>
        /// <returns>True if the embedded version found and deserialized, otherwise false.</returns>
        private static bool TryDeserializeSmartRunbookComment(GraphRunbook sourceRunbook, out IRunbook result)
        {
            // Check if the comment exists
            var workflowScriptActivity = sourceRunbook.Activities.FirstOrDefault(x => x.EntityId.Equals(AlertId, StringComparison.OrdinalIgnoreCase)) as WorkflowScriptActivity;

            // The as-cast yields null when the matching activity is not a WorkflowScriptActivity,
            // which then falls through to normal conversion.
            if (workflowScriptActivity != null)
            {
                // Drops the first two and last two characters around the embedded text; a Process
                // shorter than 4 characters makes Substring throw ArgumentOutOfRangeException,
                // which is not wrapped.
                var substringLength = workflowScriptActivity.Process.Length - 4;
                // For example, a Process of length 10 yields the 6 characters at index 2 through
                // 7.
                var comment = workflowScriptActivity.Process.Substring(2, substringLength);
                var serializer = new LocalRunbookSerializer();
                result = serializer.Deserialize(comment);
                return true;
            }

            result = null;
            return false;
        }
    }
}
