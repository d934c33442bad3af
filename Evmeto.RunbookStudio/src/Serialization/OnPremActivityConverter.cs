/*
 * Converts studio-model activities into graph-runbook model activities through a visitor. Each
 * Convert call creates a fresh visitor holding the discovery service and the Force flag, and
 * Accept dispatches to the Visit overload for the activity's concrete type. Each Visit copies the
 * fields the target supports and scales the diagram position through a static matrix. For command
 * and invoke-runbook activities, Visit also converts the activity type and fills parameter
 * descriptors through OnPremDataSourceConverter. Smart activities are first finalized by the
 * discovery service and the result is visited again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EnsureThat;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Common.Exceptions;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.IntegrationModule.Common.Extensions;
using Activity = Evmeto.Azure.GraphRunbook.Model.Activity;
using Point = System.Windows.Point;
using Matrix = System.Windows.Media.Matrix;

namespace Evmeto.RunbookStudio.Serialization
{
    public sealed class OnPremActivityConverter
    {
        private readonly IDiscoveryService _discoveryService;

        public OnPremActivityConverter(IDiscoveryService discoveryService)
        {
            _discoveryService = Ensure.Any.IsNotNull(discoveryService, nameof(discoveryService));
        }

        public IEnumerable<Activity> Convert(IEnumerable<Models.Activity> activities, bool force = false)
        {
            // Select is lazy, so activities are converted, and conversion exceptions are thrown,
            // only when the result is enumerated. Every element uses the same force value.
            return activities.Select(x => Convert(x, force));
        }

        public Activity Convert(Models.Activity activity, bool force = false)
        {
            Ensure.Any.IsNotNull(activity, nameof(activity));

            // A new visitor per call keeps Force from carrying over between conversions.
            var visitor = new OnPremToAzureActivityVisitor(_discoveryService) { Force = force };
            return activity.Accept(visitor);
        }

        private class OnPremToAzureActivityVisitor : IActivityVisitor<Activity>
        {
            private readonly IDiscoveryService _discoveryService;

            public OnPremToAzureActivityVisitor(IDiscoveryService discoveryService)
            {
                _discoveryService = discoveryService;
            }

            public bool Force { get; set; }

            /// <summary>
            /// Built once for all visitors: X is unchanged and Y is scaled by 0.875, so an on-prem
            /// point (200, 400) becomes (200, 350).
            /// </summary>
            private static readonly Matrix PositionMatrix = CreatePositionMatrix();

            public Activity Visit(CommandActivity activity)
            {
                Ensure.Any.IsNotNull(activity, nameof(activity));

                // The int casts below truncate toward zero, so a Y of 401 scales to 350.875 and is
                // stored as 350.
                var position = GetPosition(activity.Position);
                // Resolves to the private CommandActivityType overload, which drops common
                // parameters from every set.
                var activityType = Convert(activity.ActivityType);

                var action = new Azure.GraphRunbook.Model.CommandActivity(activity.Name, activityType, activity.Id)
                {
                    CheckpointAfter = activity.IsCheckpoint,
                    CustomParameters = activity.CustomParameters,
                    Description = activity.Description,
                    ParameterSetName = activity.ParameterSet,
                    LoopExitCondition = Convert(activity.LoopExitCondition),
                    ExceptionsToErrors = activity.ExceptionsToErrors,
                    LoopDelay = new Azure.GraphRunbook.Model.ConstantValueDescriptor(activity.LoopDelay),
                    PositionX = (int)position.X,
                    PositionY = (int)position.Y
                };

                // These checks run after the action is built but before it is returned, so a
                // missing or unknown parameter set throws and no activity is produced.
                if (string.IsNullOrEmpty(activity.ParameterSet))
                {
                    throw ExceptionFactory.PowerShellParameterSetNotDefined(activity.Name);
                }

                // A null result means no set with that name exists on the activity type.
                var parameterSet = activity.ActivityType.ParameterSets.GetParameterSet(activity.ParameterSet);
                if (parameterSet == null)
                {
                    throw ExceptionFactory.PowerShellParameterSetNotFound(activity.Name, activity.ParameterSet);
                }

                // Only the parameters of the chosen set are matched against the activity's values;
                // values for parameters outside that set are ignored.
                AddParameters(action, parameterSet.Parameters, activity.Parameters);

                return action;
            }

            public Activity Visit(InvokeRunbookActivity activity)
            {
                Ensure.Any.IsNotNull(activity, nameof(activity));

                var position = GetPosition(activity.Position);
                var activityType = Convert(activity.ActivityType);

                var action = new Azure.GraphRunbook.Model.InvokeRunbookActivity(activity.Name, activityType, activity.Id)
                {
                    CheckpointAfter = activity.IsCheckpoint,
                    Description = activity.Description,
                    ParameterSetName = "Default",
                    LoopExitCondition = Convert(activity.LoopExitCondition),
                    ExceptionsToErrors = activity.ExceptionsToErrors,
                    LoopDelay = new Azure.GraphRunbook.Model.ConstantValueDescriptor(activity.LoopDelay),
                    PositionX = (int)position.X,
                    PositionY = (int)position.Y
                };

                // All of the runbook type's parameters are matched, because invoke-runbook types
                // carry one flat parameter list.
                return AddParameters(action, activity.ActivityType.Parameters, activity.Parameters);
            }

            public Activity Visit(WorkflowScriptActivity activity)
            {
                Ensure.Any.IsNotNull(activity, nameof(activity));

                var position = GetPosition(activity.Position);

                var action = new Azure.GraphRunbook.Model.WorkflowScriptActivity(activity.Name, activity.Id)
                {
                    CheckpointAfter = activity.IsCheckpoint,
                    Description = activity.Description,
                    LoopExitCondition = Convert(activity.LoopExitCondition),
                    ExceptionsToErrors = activity.ExceptionsToErrors,
                    LoopDelay = new Azure.GraphRunbook.Model.ConstantValueDescriptor(activity.LoopDelay),
                    PositionX = (int)position.X,
                    PositionY = (int)position.Y,
                    Process = activity.Process
                };

                // OutputTypeNames is assigned only when an output type name is present, giving a
                // one-element list.
                if (activity.OutputTypeName.IsNotNullOrEmpty())
                {
                    action.OutputTypeNames = new List<string> {activity.OutputTypeName};
                }

                return action;
            }

            public Activity Visit(JunctionActivity activity)
            {
                Ensure.Any.IsNotNull(activity, nameof(activity));

                var position = GetPosition(activity.Position);

                // Junctions carry no loop settings, parameters or custom parameters, so only
                // identity, description, checkpoint and position are copied.
                return new Azure.GraphRunbook.Model.JunctionActivity(activity.Name, activity.Id)
                {
                    CheckpointAfter = activity.IsCheckpoint,
                    Description = activity.Description,
                    PositionX = (int)position.X,
                    PositionY = (int)position.Y
                };
            }

            public Activity Visit(InlineScriptActivity activity)
            {
                Ensure.Any.IsNotNull(activity, nameof(activity));

                var position = GetPosition(activity.Position);

                return new Azure.GraphRunbook.Model.InlineScriptActivity(activity.Name, activity.Id)
                {
                    Description = activity.Description,
                    CustomParameters = activity.CustomParameters,
                    CheckpointAfter = activity.IsCheckpoint,
                    ScriptBlock = activity.ScriptBlock,
                    LoopExitCondition = Convert(activity.LoopExitCondition),
                    LoopDelay = new Azure.GraphRunbook.Model.ConstantValueDescriptor(activity.LoopDelay),
                    PositionX = (int)position.X,
                    PositionY = (int)position.Y
                };
            }

            public Activity Visit(SmartActivity activity)
            {
                Ensure.Any.IsNotNull(activity, nameof(activity));

                // The visitor's Force value is passed on to finalization.
                var finalizeOptions = new FinalizeOptions { Force = Force };
                var finalized = _discoveryService.FinalizeSmartActivity(activity, finalizeOptions);
                // The finalized activity takes the smart activity's Id, so the converted result
                // keeps the same identity.
                finalized.Id = activity.Id;

                // Overload resolution on the finalized activity's type selects another Visit
                // method.
                return Visit(finalized);
            }

            /// <summary>
            /// Walks the declared parameters rather than the value dictionary, looking values up by
            /// parameter Id. A declared parameter with no value, or whose value converts to a null
            /// descriptor, gets no entry. Assigning through the indexer replaces any existing
            /// descriptor for that Id. The same activity instance is returned so callers can return
            /// it directly.
            /// </summary>
            private static Activity AddParameters(Azure.GraphRunbook.Model.InvocationActivity activity, IEnumerable<Parameter> parameters, IDictionary<string, IDataSource> parameterValues)
            {
                foreach (var parameter in parameters)
                {
                    if (parameterValues.TryGetValue(parameter.Id, out var value))
                    {
                        var descriptor = OnPremDataSourceConverter.Convert(parameter, value);
                        if (descriptor != null)
                        {
                            activity.Parameters[parameter.Id] = descriptor;
                        }
                    }
                }
                return activity;
            }

            /// <summary>
            /// ModuleName is left empty for orchestrator asset-management activities and copied for
            /// all others; every parameter set is converted.
            /// </summary>
            private static Azure.GraphRunbook.Model.CommandActivityType Convert(CommandActivityType value)
            {
                return new Azure.GraphRunbook.Model.CommandActivityType
                {
                    CommandName = value.CommandName,
                    ModuleName = value.IsOrchestratorAssetManagementActivity() ? String.Empty : value.ModuleName,
                    InputParameterSets = value.ParameterSets.Select(Convert).ToList()
                };
            }

            private static Azure.GraphRunbook.Model.Condition Convert(ConditionalExpression value)
            {
                // Mode is Enabled only when the on-prem expression is enabled, and Disabled
                // otherwise.
                return new Azure.GraphRunbook.Model.Condition(value.Expression)
                {
                    Mode = value.IsEnabled ? Azure.GraphRunbook.Model.ConditionMode.Enabled : Azure.GraphRunbook.Model.ConditionMode.Disabled
                };
            }

            private static Azure.GraphRunbook.Model.InvokeRunbookActivityType Convert(InvokeRunbookActivityType value)
            {
                // Wraps the type's flat parameter list in one set named "Default", the shape that
                // the cloud-to-on-prem converter reads back through its first set.
                return new Azure.GraphRunbook.Model.InvokeRunbookActivityType
                {
                    CommandName = value.CommandName,
                    InputParameterSets = new List<Azure.GraphRunbook.Model.ParameterSet>
                    {
                        new Azure.GraphRunbook.Model.ParameterSet()
                        {
                            Name = "Default",
                            Parameters = value.Parameters.Select(Convert).ToList()
                        }
                    }
                };
            }

            private static Azure.GraphRunbook.Model.ParameterSet Convert(ParameterSet parameterSet)
            {
                return new Azure.GraphRunbook.Model.ParameterSet()
                {
                    Name = parameterSet.Name,
                    Parameters = parameterSet.Parameters.Where(x => !x.IsCommonParameter()).Select(Convert).ToList()
                };
            }

            private static Azure.GraphRunbook.Model.Parameter Convert(Parameter parameter)
            {
                // The parameter Id becomes the target name, and Optional is the negation of
                // IsRequired.
                return new Azure.GraphRunbook.Model.Parameter(parameter.Id)
                {
                    DefaultValue = parameter.DefaultValue,
                    Description = parameter.Description,
                    Optional = !parameter.IsRequired,
                    TypeName = parameter.TypeName
                };
            }

            private static Matrix CreatePositionMatrix()
            {
                const double minX = 0;
                const double maxX = 1;
                const double minY = 0;
                const double maxY = 0.875;

                // Scaling a new identity matrix by (1, 0.875) yields a plain diagonal scale with
                // no translation.
                var diagramPositionMatrix = new Matrix();
                diagramPositionMatrix.Scale(maxX - minX, maxY - minY);
                return diagramPositionMatrix;
            }

            private static Point GetPosition(Point? position)
            {
                // A missing position becomes the origin, which maps to (0, 0); otherwise X is kept
                // and Y is multiplied by 0.875.
                return Point.Multiply(position ?? new Point(), PositionMatrix);
            }
        }
    }
}
