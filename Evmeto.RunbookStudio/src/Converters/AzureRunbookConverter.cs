/*
 * Converts a source graph runbook into a GraphicalRunbook model. Convert fills Runbook through
 * AddOrUpdate in a fixed order: parameters, then links, then activities, then output types. Each
 * source activity is dispatched through Accept to one of the IActivityVisitor methods, which casts
 * it to a concrete source type, builds the matching model activity in _currentActivity and adds
 * it. For command and invoke-runbook activities, each parameter's value descriptor is visited with
 * _currentParameter set to its key. The IValueDescriptorVisitor methods then turn the descriptor
 * into a data source stored on the current activity. Stroke colors are read while converting, so
 * they must be set before Convert.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using EnsureThat;
using Evmeto.Azure.GraphRunbook.Model;
using Evmeto.Azure.GraphRunbook.Model.ExecutableView;
using Evmeto.RunbookStudio.Common.Exceptions;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Serialization;
using Evmeto.RunbookStudio.Services;
using Activity = Evmeto.RunbookStudio.Models.Activity;
using IActivityVisitor = Evmeto.Azure.GraphRunbook.Model.ExecutableView.IActivityVisitor;
using ActivityLink = Evmeto.RunbookStudio.Models.ActivityLink;
using CommandActivity = Evmeto.RunbookStudio.Models.CommandActivity;
using CommandActivityType = Evmeto.RunbookStudio.Models.CommandActivityType;
using InlineScriptActivity = Evmeto.RunbookStudio.Models.InlineScriptActivity;
using InvokeRunbookActivity = Evmeto.RunbookStudio.Models.InvokeRunbookActivity;
using InvokeRunbookActivityType = Evmeto.RunbookStudio.Models.InvokeRunbookActivityType;
using JunctionActivity = Evmeto.RunbookStudio.Models.JunctionActivity;
using ParameterSet = Evmeto.Azure.GraphRunbook.Model.ParameterSet;
using WorkflowScriptActivity = Evmeto.RunbookStudio.Models.WorkflowScriptActivity;

namespace Evmeto.RunbookStudio.Converters
{
    public sealed partial class AzureRunbookConverter : IActivityVisitor, IValueDescriptorVisitor
    {
        /// <summary>
        /// Looked up by FromAzure so command metadata can come from discovery rather than from the
        /// runbook file.
        /// </summary>
        private readonly IDiscoveryService _discoveryService;
        /// <summary>
        /// Scales y by 1.35 and leaves x unchanged, so a source point (100, 200) becomes (100,
        /// 270).
        /// </summary>
        private readonly Matrix _pointConversionMatrix;
        private readonly GraphRunbook _sourceRunbook;
        /// <summary>
        /// The activity being built; value-descriptor visits write their data sources into it, and
        /// it is not cleared between activities.
        /// </summary>
        private Activity _currentActivity;
        /// <summary>
        /// Key under which the next visited value descriptor is stored; set just before each
        /// descriptor's Accept.
        /// </summary>
        private string _currentParameter;

        public AzureRunbookConverter(GraphRunbook sourceRunbook, IDiscoveryService discoveryService)
        {
            // EnsureThat throws ArgumentNullException for null and otherwise returns the argument.
            _sourceRunbook = Ensure.Any.IsNotNull(sourceRunbook, nameof(sourceRunbook));
            _discoveryService = Ensure.Any.IsNotNull(discoveryService, nameof(discoveryService));
            // Starts empty; because the property has a setter, assigning another runbook before
            // Convert redirects all output into it.
            Runbook = new GraphicalRunbook();

            // NOTE: This matrix is used to ensure the position of activities in Evmeto.Azure.GraphRunbook.Model
            // are compatible with the coordinate scheme used by Infragistics.
            _pointConversionMatrix = new Matrix();
            // Scale on a fresh identity matrix leaves only this scale, with no rotation or
            // translation.
            _pointConversionMatrix.Scale(1.0, 1.35);
        }

        /// <summary>
        /// Copied onto each activity as it is built; if it is left unset, activities get a null
        /// color.
        /// </summary>
        public string ActivityStrokeColor { get; set; }
        public string LinkStrokeColor { get; set; }
        public IGraphicalRunbook Runbook { get; set; }

        /// <summary>
        /// Only invoke-runbook and command concrete types are handled; any other
        /// IInvocationActivity implementation throws InvalidRunbookException naming the activity.
        /// </summary>
        void IActivityVisitor.Visit(IInvocationActivity activity)
        {
            if (activity is Azure.GraphRunbook.Model.InvokeRunbookActivity typedActivity)
            {
                Visit(typedActivity);
                // Added only after Visit returns, so the activity already carries every parameter
                // data source.
                Runbook.AddOrUpdate(_currentActivity);
            }
            else if (activity is Azure.GraphRunbook.Model.CommandActivity command)
            {
                Visit(command);
                Runbook.AddOrUpdate(_currentActivity);
            }
            else
            {
                throw new InvalidRunbookException($"Failed to convert activity '{activity.Name}'.");
            }
        }

        /// <summary>
        /// Like the invocation case, an IInlineScriptActivity that is not the concrete source type
        /// is rejected, not skipped.
        /// </summary>
        void IActivityVisitor.Visit(IInlineScriptActivity activity)
        {
            if (activity is Azure.GraphRunbook.Model.InlineScriptActivity typedActivity)
            {
                Visit(typedActivity);
                Runbook.AddOrUpdate(_currentActivity);
            }
            else
            {
                throw new InvalidRunbookException($"Failed to convert activity '{activity.Name}'.");
            }
        }

        void IActivityVisitor.Visit(IJunctionActivity activity)
        {
            if (activity is Azure.GraphRunbook.Model.JunctionActivity typedActivity)
            {
                Visit(typedActivity);
                Runbook.AddOrUpdate(_currentActivity);
            }
            else
            {
                throw new InvalidRunbookException($"Failed to convert activity '{activity.Name}'.");
            }
        }

        void IActivityVisitor.Visit(IWorkflowScriptActivity activity)
        {
            if (activity is Azure.GraphRunbook.Model.WorkflowScriptActivity typedActivity)
            {
                Visit(typedActivity);
                Runbook.AddOrUpdate(_currentActivity);
            }
            else
            {
                throw new InvalidRunbookException($"Failed to convert activity '{activity.Name}'.");
            }
        }

        /// <summary>
        /// Null, empty and other constants map to three distinct data sources; null is tested first
        /// because calling Equals on a null Value would throw.
        /// </summary>
        void IValueDescriptorVisitor.Visit(IConstantValueDescriptor valueDescriptor)
        {
            if (valueDescriptor.Value == null)
            {
                SetParameterValue(new NullConstantValueDataSource());
            }
            else if (valueDescriptor.Value.Equals(string.Empty))
            {
                SetParameterValue(new EmptyStringConstantValueDataSource());
            }
            else
            {
                SetParameterValue(new ConstantValueDataSource(valueDescriptor.Value));
            }
        }

        void IValueDescriptorVisitor.Visit(IPowerShellExpressionValueDescriptor valueDescriptor) =>
            SetParameterValue(new PowerShellExpressionDataSource(valueDescriptor.Expression));

        /// <summary>
        /// Joins the field path with dots, so ["Value", "Name"] gives "Value.Name"; a null path
        /// leaves Path null and an empty one gives an empty string.
        /// </summary>
        void IValueDescriptorVisitor.Visit(IActivityOutputValueDescriptor valueDescriptor)
        {
            var field = valueDescriptor.FieldPath == null ? null : string.Join(".", valueDescriptor.FieldPath);
            var dataSource = new ActivityOutputDataSource(valueDescriptor.ActivityName.ToString())
            {
                Path = field
            };

            SetParameterValue(dataSource);
        }

        /// <summary>
        /// This and the next three asset visits store only the asset's name as a string; the asset
        /// itself is not resolved here.
        /// </summary>
        void IValueDescriptorVisitor.Visit(IAutomationVariableValueDescriptor valueDescriptor) =>
            SetParameterValue(new VariableAssetDataSource(valueDescriptor.VariableName.ToString()));

        void IValueDescriptorVisitor.Visit(IAutomationCertificateValueDescriptor valueDescriptor) =>
            SetParameterValue(new CertificateAssetDataSource(valueDescriptor.CertificateName.ToString()));

        void IValueDescriptorVisitor.Visit(IAutomationCredentialValueDescriptor valueDescriptor) =>
            SetParameterValue(new CredentialAssetDataSource(valueDescriptor.CredentialName.ToString()));

        void IValueDescriptorVisitor.Visit(IAutomationConnectionValueDescriptor valueDescriptor) =>
            SetParameterValue(new ConnectionAssetDataSource(valueDescriptor.ConnectionName.ToString()));

        void IValueDescriptorVisitor.Visit(IRunbookParameterValueDescriptor valueDescriptor) =>
            SetParameterValue(new RunbookParameterDataSource(valueDescriptor.ParameterName.ToString()));

        /// <summary>
        /// Links are added before the activities they name by entity id, and activities are added
        /// before output types.
        /// </summary>
        public IGraphicalRunbook Convert()
        {
            ConvertParameters();
            ConvertLinks();
            ConvertActivities();
            ConvertOutputTypes();
            return Runbook;
        }

        /// <summary>
        /// Maps entity ids directly without looking up activities, so it can run on its own; the
        /// color is whatever LinkStrokeColor holds at call time.
        /// </summary>
        public ActivityLink ConvertLink(Link source)
        {
            Ensure.Any.IsNotNull(source, nameof(source));

            return new ActivityLink
            {
                Description = source.Description,
                ChildActivity = source.DestinationActivityEntityId,
                LinkType = source.LinkType.Convert(),
                LinkStreamType = source.LinkStreamType.Convert(),
                ParentActivity = source.SourceActivityEntityId,
                Condition = source.Condition.Convert(),
                StrokeColor = LinkStrokeColor
            };
        }

        /// <summary>
        /// Integer source coordinates become a scaled Point, e.g. (40, 100) becomes (40, 135).
        /// </summary>
        private Point AdjustPosition(int x, int y) => Point.Multiply(new Point(x, y), _pointConversionMatrix);

        private void ConvertActivities()
        {
            foreach (var activity in _sourceRunbook.Activities)
            {
                // Double dispatch: Accept calls back into the IActivityVisitor method for the
                // activity's interface type.
                activity.Accept(this);
            }
        }

        /// <summary>
        /// Every link of the source becomes an activity link; the activities it joins are added
        /// afterwards by ConvertActivities.
        /// </summary>
        private void ConvertLinks()
        {
            // OfType silently skips link entries that are not the concrete Link type, unlike
            // activities, which throw instead.
            foreach (var link in _sourceRunbook.Links.OfType<Link>())
            {
                Runbook.AddOrUpdate(ConvertLink(link));
            }
        }

        /// <summary>
        /// The input parameters keep their source order as their position.
        /// </summary>
        private void ConvertParameters()
        {
            // Counts only the parameters kept by the OfType filter, so three kept parameters get
            // positions 0, 1 and 2.
            var position = 0;
            foreach (var parameter in _sourceRunbook.Parameters.OfType<Azure.GraphRunbook.Model.Parameter>())
            {
                // IsRequired is the inverse of the source's Optional flag.
                Runbook.AddOrUpdate(new RunbookParameter
                {
                    Name = parameter.Name.ToString(),
                    DefaultValue = parameter.DefaultValue,
                    Description = parameter.Description,
                    IsRequired = !parameter.Optional,
                    TypeName = parameter.TypeName,
                    Position = position++
                });
            }
        }

        /// <summary>
        /// Only a constant descriptor whose value is a TimeSpan gives a delay; null, expressions or
        /// constants of other types all give zero.
        /// </summary>
        private static TimeSpan ConvertLoopDelay(IValueDescriptor value)
        {
            var span = (value as ConstantValueDescriptor)?.Value as TimeSpan?;
            return span ?? TimeSpan.FromSeconds(0);
        }

        private void ConvertOutputTypes()
        {
            foreach (var outputType in _sourceRunbook.OutputTypes)
            {
                Runbook.AddOrUpdate(new RunbookOutput(outputType) { TypeName = outputType });
            }
        }

        /// <summary>
        /// Prefers discovered command metadata; otherwise it rebuilds parameter sets and output
        /// types from the sets stored in the runbook.
        /// </summary>
        private CommandActivityType FromAzure(Azure.GraphRunbook.Model.CommandActivityType source)
        {
            // Throws for a null command type before any lookup.
            EnsureArg.IsNotNull(source, nameof(source));
            var commandType = new CommandActivityType(source.ModuleName, source.CommandName);
            if (_discoveryService.TryGetCommand(source.ModuleName, source.CommandName, out PowerShellCommand command))
            {
                commandType.ParameterSets = command.ParameterSets;
                commandType.OutputTypes = command.OutputTypes;
            }
            else
            {
                commandType.ParameterSets = source.InputParameterSets.Convert().ToList();
                // One output type name per parameter set, in set order, so sets sharing an output
                // type give repeated names.
                commandType.OutputTypes = source.InputParameterSets.Select(x => x.OutputTypeName).ToList();
            }

            return commandType;
        }

        /// <summary>
        /// Only value-descriptor visits call this; it requires _currentActivity to be a
        /// ParameterizedActivity and throws InvalidOperationException otherwise.
        /// </summary>
        private void SetParameterValue(IDataSource dataSource)
        {
            if (!(_currentActivity is ParameterizedActivity paramActivity))
            {
                throw new InvalidOperationException(
                    $"The activity '{_currentActivity.Name}' does not have parameters.");
            }

            // Stored under the key set by the parameter loop that triggered this visit.
            paramActivity.Parameters[_currentParameter] = dataSource;
        }

        private void Visit(Azure.GraphRunbook.Model.CommandActivity source)
        {
            // The type is built first because the parameter-set check below reads its
            // ParameterSets.
            var type = FromAzure(source.CommandType);
            var newActivity = new CommandActivity(type, source.EntityId)
            {
                CustomParameters = source.CustomParameters,
                Description = source.Description,
                IsCheckpoint = source.CheckpointAfter,
                Name = source.Name.ToString(),
                ParameterSet = source.ParameterSetName,
                ExceptionsToErrors = source.ExceptionsToErrors,
                LoopExitCondition = source.LoopExitCondition.Convert(),
                LoopDelay = ConvertLoopDelay(source.LoopDelay),
                Position = AdjustPosition(source.PositionX, source.PositionY),
                StrokeColor = ActivityStrokeColor
            };

            // Azure API limitation: command activties can have a parameter set
            // specified, but it may not exist in the command itself. Handle that.
            if (!type.ParameterSets.Any(x => x.Name.Equals(newActivity.ParameterSet, StringComparison.OrdinalIgnoreCase)))
            {
                // A saved set name missing from the command, compared case-insensitively, is
                // replaced by the default set, or by null when there is no default.
                var defaultParameterSet = type.GetDefaultParameterSet();
                newActivity.ParameterSet = defaultParameterSet?.Name;
            }

            // Must be assigned before the parameter loop because SetParameterValue writes into
            // _currentActivity.
            _currentActivity = newActivity;

            foreach (var parameter in source.Parameters)
            {
                // Set before Accept so the descriptor visit stores its data source under this
                // parameter's name.
                _currentParameter = parameter.Key.ToString();
                parameter.Value.Accept(this);
            }
        }

        private void Visit(Azure.GraphRunbook.Model.InlineScriptActivity source)
        {
            // Inline scripts have no parameter loop, so no value descriptors are visited for them.
            _currentActivity = new InlineScriptActivity(source.EntityId)
            {
                CustomParameters = source.CustomParameters,
                Description = source.Description,
                IsCheckpoint = source.CheckpointAfter,
                Name = source.Name.ToString(),
                LoopExitCondition = source.LoopExitCondition.Convert(),
                LoopDelay = ConvertLoopDelay(source.LoopDelay),
                Position = AdjustPosition(source.PositionX, source.PositionY),
                ScriptBlock = source.ScriptBlock,
                StrokeColor = ActivityStrokeColor
            };
        }

        private void Visit(Azure.GraphRunbook.Model.InvokeRunbookActivity source)
        {
            // The cast throws InvalidCastException if the invocation type is not the concrete
            // source InvokeRunbookActivityType.
            var type = ((Azure.GraphRunbook.Model.InvokeRunbookActivityType)source.InvocationActivityType).Convert();
            var newActivity = new InvokeRunbookActivity(type, source.EntityId)
            {
                CustomParameters = source.CustomParameters,
                Description = source.Description,
                IsCheckpoint = source.CheckpointAfter,
                ExceptionsToErrors = source.ExceptionsToErrors,
                Name = source.Name.ToString(),
                LoopExitCondition = source.LoopExitCondition.Convert(),
                LoopDelay = ConvertLoopDelay(source.LoopDelay),
                Position = AdjustPosition(source.PositionX, source.PositionY),
                StrokeColor = ActivityStrokeColor
            };

            // Assigned before the loop for the same reason as in the command visit.
            _currentActivity = newActivity;
            foreach (var parameter in source.Parameters)
            {
                _currentParameter = parameter.Key.ToString();
                parameter.Value.Accept(this);
            }
        }

        private void Visit(Azure.GraphRunbook.Model.JunctionActivity source)
        {
            // Junctions carry no loop settings, custom parameters or exception flag, so only
            // common fields are copied.
            _currentActivity = new JunctionActivity(source.EntityId)
            {
                Description = source.Description,
                IsCheckpoint = source.CheckpointAfter,
                Name = source.Name.ToString(),
                Position = AdjustPosition(source.PositionX, source.PositionY),
                StrokeColor = ActivityStrokeColor
            };
        }

        private void Visit(Azure.GraphRunbook.Model.WorkflowScriptActivity source)
        {
            // OutputTypeName is null when the source list is null or empty.
            _currentActivity = new WorkflowScriptActivity(source.EntityId)
            {
                Description = source.Description,
                IsCheckpoint = source.CheckpointAfter,
                Name = source.Name.ToString(),
                ExceptionsToErrors = source.ExceptionsToErrors,
                Position = AdjustPosition(source.PositionX, source.PositionY),
                LoopExitCondition = source.LoopExitCondition.Convert(),
                LoopDelay = ConvertLoopDelay(source.LoopDelay),
                Begin = source.Begin,
                Process = source.Process,
                End = source.End,
                StrokeColor = ActivityStrokeColor,
                // Although Azure supports multiple output types per activity,
                // RBS does not. Only the first output type is kept.
                OutputTypeName = source.OutputTypeNames?.FirstOrDefault(),
            };
        }
    }
}
