/*
 * Builds an Azure GraphRunbook from a studio graphical runbook by copying input parameters, output
 * types, enabled activities and enabled links. It then adds a comment activity carrying the whole
 * source runbook, serialized inside a PowerShell block comment. The public Convert fixes the step
 * order: activities go through OnPremActivityConverter with the discovery service, and links are
 * mapped field by field. The metadata comment comes last because it reads the converted activities
 * and links to find where to attach. All steps write into the one GraphRunbook field created with
 * the converter, and that same instance is returned.
 */
namespace Evmeto.RunbookStudio.Serialization;

using System.Collections.Generic;
using System.Linq;
using System.Windows;
using EnsureThat;
using JetBrains.Annotations;
using Evmeto.Azure.GraphRunbook.Model;
using Evmeto.Azure.GraphRunbook.Model.ExecutableView;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Extensions;
using Evmeto.RunbookStudio.Resources;
using Evmeto.RunbookStudio.Services;
using LinkStreamType = Evmeto.Azure.GraphRunbook.Model.ExecutableView.LinkStreamType;
using LinkType = Evmeto.Azure.GraphRunbook.Model.ExecutableView.LinkType;
using Condition = Evmeto.Azure.GraphRunbook.Model.Condition;
using WorkflowScriptActivity = Evmeto.Azure.GraphRunbook.Model.WorkflowScriptActivity;
using Parameter = Evmeto.Azure.GraphRunbook.Model.Parameter;

public class OnPremRunbookConverter
{
    /// <summary>
    /// Fixed identifier passed when creating the alert comment activity.
    /// </summary>
    private const string AlertId = "046E5C84-1F3A-4ED8-95D6-557AA15C3827";
    private readonly IDiscoveryService _discoveryService;
    private readonly GraphRunbook _azureRunbook = new();
    private IGraphicalRunbook _sourceRunbook;

    public OnPremRunbookConverter([NotNull] IDiscoveryService discoveryService)
    {
        _discoveryService = Ensure.Any.IsNotNull(discoveryService, nameof(discoveryService));
    }

    public GraphRunbook Convert([NotNull] IGraphicalRunbook sourceRunbook, bool force = false)
    {
        // Stored for the private steps, which read the source through this field instead of
        // through parameters.
        _sourceRunbook = sourceRunbook;

        ConvertInputParameters();
        ConvertOutputTypes();
        ConvertActivities(force);
        ConvertLinks();
        AddMetadataComment();

        return _azureRunbook;
    }

    [NotNull]
    private static Parameter Convert(RunbookParameter parameter)
    {
        // Optional is the inverse of IsRequired; default value, description and type name are
        // copied as they are.
        return new Parameter(parameter.Name)
        {
            DefaultValue = parameter.DefaultValue,
            Description = parameter.Description,
            Optional = !parameter.IsRequired,
            TypeName = parameter.TypeName
        };
    }

    //
    // This method adds a comment at the beginning of the graphical runbook
    // (at the position of the the activity with the smallest x-/y-coordinates).
    // This is necessary to let a user or tools know that a graphical runbook has been created/managed by RS.
    //
    private void AddMetadataComment()
    {
        var commentPosition = GetMetadataCommentPosition();
        // The comment embeds the studio's own runbook format, wrapped in <# #> so it sits as a
        // PowerShell block comment inside the activity's process text.
        var serializedRunbook = new LocalRunbookSerializer().Serialize(_sourceRunbook);
        var workflowScriptActivity = new WorkflowScriptActivity("ALERT: Changes should only be made in Evmeto Runbook Studio", AlertId)
        {
            Description = CommonStrings.SmartRunbookWarning,
            PositionX = (int)commentPosition.X,
            PositionY = (int)commentPosition.Y,
            Process = "<#" + serializedRunbook + "#>"
        };

        // Only runbook types that support workflow get a Sequence link from the comment to the
        // first activity with no incoming link. Other types, and runbooks without a root, get the
        // comment unlinked. Root detection runs before the comment is added, so it never picks the
        // comment itself.
        if (_sourceRunbook.RunbookType.SupportsWorkflow())
        {
            var firstRootActivity = GetRootActivities().FirstOrDefault();

            if (firstRootActivity != null)
            {
                var alertLink = new Link(workflowScriptActivity, firstRootActivity, LinkType.Sequence, LinkStreamType.Output);

                _azureRunbook.AddActivity(workflowScriptActivity);
                _azureRunbook.AddLink(alertLink);

                return;
            }
        }

        _azureRunbook.AddActivity(workflowScriptActivity);
    }

    [NotNull]
    private static LinkType Convert(Models.LinkType source)
    {
        // Every source link type other than Pipeline becomes Sequence.
        return source switch
        {
            Models.LinkType.Pipeline => LinkType.Pipeline,
            _ => LinkType.Sequence
        };
    }

    [NotNull]
    private static LinkStreamType Convert(Models.LinkStreamType value)
    {
        // Every source stream other than Output becomes Error.
        return value switch
        {
            Models.LinkStreamType.Output => LinkStreamType.Output,
            _ => LinkStreamType.Error
        };
    }

    [NotNull]
    private static Link Convert(ActivityLink source)
    {
        // The initializer replaces the constructor's Output stream with the converted stream type.
        return new Link(source.ParentActivity, source.ChildActivity, Convert(source.LinkType), LinkStreamType.Output)
        {
            Condition = Convert(source.Condition),
            Description = source.Description,
            LinkStreamType = Convert(source.LinkStreamType)
        };
    }

    [NotNull]
    private static Condition Convert(ConditionalExpression value)
    {
        // The expression is kept even when the condition is disabled; only the mode records
        // whether it applies.
        return new Condition(value.Expression)
        {
            Mode = value.IsEnabled ? ConditionMode.Enabled : ConditionMode.Disabled
        };
    }

    private void ConvertActivities(bool force)
    {
        var converter = new OnPremActivityConverter(_discoveryService);
        // Disabled activities are dropped before conversion, and the force flag is passed through
        // unchanged.
        var activities = _sourceRunbook.Activities.Where(x => x.IsEnabled);
        var convertedActivities = converter.Convert(activities, force);

        foreach (var activity in convertedActivities)
        {
            _azureRunbook.AddActivity(activity);
        }
    }

    private void ConvertInputParameters()
    {
        var convertedParameters = _sourceRunbook.Parameters.Select(Convert);

        foreach (var convertedParameter in convertedParameters)
        {
            _azureRunbook.AddParameter(convertedParameter);
        }
    }

    private void ConvertLinks()
    {
        // Disabled links are dropped, so their destination activities count as roots in
        // GetRootActivities.
        var convertedLinks = _sourceRunbook.Links.Where(x => x.IsEnabled).Select(Convert);

        foreach (var convertedLink in convertedLinks)
        {
            _azureRunbook.AddLink(convertedLink);
        }
    }

    private void ConvertOutputTypes()
    {
        foreach (var outputType in _sourceRunbook.OutputTypes)
        {
            _azureRunbook.AddOutputType(outputType.TypeName);
        }
    }

    /// <summary>
    /// This returns the root activities, which are the activities with no incoming links
    /// </summary>
    public IEnumerable<IActivity> GetRootActivities()
    {
        // Collects the destination id of every converted link; an activity whose EntityId is not
        // among them is a root.
        var childActivities = _azureRunbook.Links.Select(x => x.DestinationActivityEntityId).ToHashSet();

        return _azureRunbook.Activities.Where(activity => !childActivities.Contains(activity.EntityId));
    }

    private Point GetMetadataCommentPosition()
    {
        const int OffsetX = 150;
        const int OffsetY = 150;

        // With no activities at all, the comment goes to a fixed spot at (25, 25).
        if (!_sourceRunbook.Activities.Any())
        {
            return new Point(25, 25);
        }

        // The comment sits 150 units up and left of the top-left-most activity: activities at
        // (300, 200) and (400, 100) give (150, -50). Disabled activities count too, and an
        // activity without a position counts as 0, which pulls the result to -150.
        var x = (int)_sourceRunbook.Activities.Min(activity => activity.Position?.X ?? 0) - OffsetX;
        var y = (int)_sourceRunbook.Activities.Min(activity => activity.Position?.Y ?? 0) - OffsetY;

        return new Point(x, y);
    }
}
