using System;
using System.Collections.Generic;
using EnsureThat;
using Evmeto.Azure.GraphRunbook.Model.ExecutableView;
using Evmeto.Azure.GraphRunbook.Model.Utilities;

namespace Evmeto.Azure.GraphRunbook.Model
{
    #region Core Runbook Entities

    /// <summary>
    /// Represents a Graph runbook.
    /// </summary>
    [Serializable]
    public class GraphRunbook : IRunbook
    {
        private readonly List<Activity> activities;
        private readonly List<Link> links;
        private readonly List<Parameter> parameters;
        private List<Comment> comments;
        private List<string> outputTypes;

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphRunbook"/> class.
        /// </summary>
        public GraphRunbook()
        {
            activities = new List<Activity>();
            links = new List<Link>();
            parameters = new List<Parameter>();
            comments = new List<Comment>();
            outputTypes = new List<string>();
        }

        /// <summary>
        /// Gets the comments.
        /// </summary>
        /// <value>
        /// The comments.
        /// </value>
        public IEnumerable<Comment> Comments
        {
            // The null check re-creates the list when the field arrives empty, for example after a
            // deserializer skips it. Without it, enumerating Comments would throw a
            // NullReferenceException.
            get => comments ?? (comments = new List<Comment>());
        }

        /// <summary>
        /// Gets the types of the output.
        /// </summary>
        /// <value>
        /// The types of the output.
        /// </value>
        public IEnumerable<string> OutputTypes
        {
            // The null check re-creates the list when the field is absent after deserialization,
            // so callers always get an empty sequence instead of null.
            get => outputTypes ?? (outputTypes = new List<string>());
        }

        #region IRunbook Implementation

        /// <summary>
        /// Gets the runbook's activities.
        /// </summary>
        /// <value>
        /// The activities.
        /// </value>
        public IEnumerable<IActivity> Activities
        {
            get => activities;
        }

        /// <summary>
        /// Gets the runbook's links.
        /// </summary>
        /// <value>
        /// The links.
        /// </value>
        public IEnumerable<ILink> Links
        {
            get => links;
        }

        /// <summary>
        /// Gets the runbook's parameters.
        /// </summary>
        /// <value>
        /// The parameters.
        /// </value>
        public IEnumerable<IParameter> Parameters => this.parameters;

        #endregion

        /// <summary>
        /// Adds a activity to the runbook.
        /// </summary>
        /// <param name="activity">The activity.</param>
        /// <returns>Added Activity</returns>
        /// <exception cref="System.ArgumentNullException">If activity is null.</exception>
        /// <exception cref="System.InvalidOperationException">There is an activity already added to the runbook with the same entity Id.</exception>
        public Activity AddActivity(Activity activity)
        {
            if (activity == null)
                throw new ArgumentNullException(nameof(activity));

            // Entity Ids must be unique among activities. Links and GetActivityNameByEntityId depend
            // on that, because they look activities up by Id alone.
            if (this.IsActivityEntityIdPresent(activity.EntityId))
                throw new InvalidOperationException(
                    string.Format(
                        global::System.Globalization.CultureInfo.InvariantCulture,
                        Resources.ActivityWithTheSameEntityIdPresentInTheRunbook,
                        activity.Name,
                        activity.EntityId));

            this.activities.Add(activity);
            return activity;
        }

        /// <summary>
        /// Adds the comment.
        /// </summary>
        /// <param name="comment">The comment.</param>
        public Comment AddComment(Comment comment)
        {
            if (comment == null)
                throw new ArgumentNullException(nameof(comment));

            // Comment Ids are only checked against other comments. A comment may share an Id with
            // an activity.
            if (this.IsCommentEntityIdPresent(comment.EntityId))
                throw new InvalidOperationException(
                    string.Format(
                        System.Globalization.CultureInfo.InvariantCulture,
                        Resources.CommentWithTheSameEntityIdPresentInTheRunbook,
                        comment.Name,
                        comment.EntityId));

            // This writes to the field directly, not through Comments, so it does not get the lazy
            // re-creation. If the field is null, for example after deserialization, this Add
            // throws.
            this.comments.Add(comment);
            return comment;
        }

        /// <summary>
        /// Adds a link to the runbook.
        /// </summary>
        /// <param name="link">The link.</param>
        public Link AddLink(Link link)
        {
            if (link == null)
                throw new ArgumentNullException(nameof(link));

            // Both endpoints must already be in the runbook, so activities have to be added before
            // the links that join them.
            if (!this.IsActivityEntityIdPresent(link.SourceActivityEntityId))
                throw new InvalidOperationException(Resources.LinkSourceActivityIsAbsentInTheRunbook);

            if (!this.IsActivityEntityIdPresent(link.DestinationActivityEntityId))
                throw new InvalidOperationException(Resources.LinkDestinationActivityIsAbsentInTheRunbook);

            // There is at most one link per ordered pair of activities. Only the source and
            // destination are compared, so a second link between the same pair is rejected even if
            // its type or stream differs. A link in the opposite direction is a different pair and
            // is allowed.
            if (this.IsLinkPresent(link.SourceActivityEntityId, link.DestinationActivityEntityId))
                throw new InvalidOperationException(
                    string.Format(
                        Resources.LinkBetweenActivitiesAlreadyExists,
                        this.GetActivityNameByEntityId(link.SourceActivityEntityId),
                        link.SourceActivityEntityId,
                        this.GetActivityNameByEntityId(link.DestinationActivityEntityId),
                        link.DestinationActivityEntityId));

            this.links.Add(link);
            return link;
        }

        /// <summary>
        /// Adds the type of the output.
        /// </summary>
        /// <param name="outputType">Type of the output.</param>
        /// <exception cref="ArgumentNullException">outputType</exception>
        public void AddOutputType(string outputType)
        {
            if (outputType == null)
                throw new ArgumentNullException(nameof(outputType));

            // This writes to the field directly and skips the null guard in OutputTypes. A null
            // field here raises a NullReferenceException instead of starting a new list.
            this.outputTypes.Add(outputType);
        }

        /// <summary>
        /// Adds a parameter to the runbook.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns></returns>
        public Parameter AddParameter(Parameter parameter)
        {
            if (parameter == null)
                throw new ArgumentNullException(nameof(parameter));

            // Parameters are not checked for duplicate names, so two parameters with the same name
            // can both be added.
            this.parameters.Add(parameter);
            return parameter;
        }

        private ActivityName GetActivityNameByEntityId(string activityEntityId)
        {
            // Single throws if no activity or more than one activity carries this Id. AddLink
            // calls this only after both Ids were found, and AddActivity rejects duplicate Ids, so
            // exactly one match is expected here.
            return System.Linq.Enumerable.Single(Activities, a => a.EntityId == activityEntityId).Name;
        }

        private bool IsActivityEntityIdPresent(string activityEntityId)
        {
            // This is a linear scan, so adding n activities costs O(n²) comparisons in total.
            return System.Linq.Enumerable.Any(Activities, a => a.EntityId == activityEntityId);
        }

        private bool IsCommentEntityIdPresent(string commentEntityId)
        {
            return System.Linq.Enumerable.Any(Comments, c => c.EntityId == commentEntityId);
        }

        private bool IsLinkPresent(string sourceActivityEntityId, string destinationActivityEntityId)
        {
            // The direction matters. A→B and B→A are two separate links.
            return System.Linq.Enumerable.Any(Links, link => link.SourceActivityEntityId == sourceActivityEntityId && link.DestinationActivityEntityId == destinationActivityEntityId);
        }
    }

    /// <summary>
    /// Represents a link between two activities.
    /// </summary>
    [Serializable]
    public class Link : ILink, IConditionable, IEntityWithDescription
    {
        private Condition condition;
        private int? linkStreamType;

        /// <summary>
        /// Initializes a new instance of the <see cref="Link"/> class.
        /// </summary>
        /// <param name="source">The source activity.</param>
        /// <param name="destination">The destination activity.</param>
        /// <param name="linkType">Type of the link.</param>
        /// <param name="linkStreamType">Type of the link stream.</param>
        /// <exception cref="ArgumentNullException">source;destination</exception>
        public Link(
            IActivity source,
            IActivity destination,
            LinkType linkType,
            LinkStreamType linkStreamType = LinkStreamType.Output)
            : this(
                Ensure.Any.IsNotNull(source, nameof(source)).EntityId,
                Ensure.Any.IsNotNull(destination, nameof(destination)).EntityId,
                linkType,
                linkStreamType
                )
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Link"/> class.
        /// </summary>
        /// <param name="sourceActivityEntityId">The source activity Id.</param>
        /// <param name="destinationActivityEntityId">The destination activity Id.</param>
        /// <param name="linkType">Type of the link.</param>
        /// <param name="linkStreamType">Type of the link stream.</param>
        /// <exception cref="ArgumentNullException">sourceActivityEntityId;destinationActivityEntityId</exception>
        public Link(
            string sourceActivityEntityId,
            string destinationActivityEntityId,
            LinkType linkType,
            LinkStreamType linkStreamType = LinkStreamType.Output)
        {
            // A new link starts with a Disabled condition that has an empty expression, so
            // EffectiveCondition is null until the condition is enabled or replaced.
            this.condition = new Condition();
            // Ids must be non-empty. Whether they refer to activities in the runbook is checked
            // only in GraphRunbook.AddLink.
            this.SourceActivityEntityId = Ensure.String.IsNotNullOrEmpty(sourceActivityEntityId, nameof(sourceActivityEntityId));
            this.DestinationActivityEntityId = Ensure.String.IsNotNullOrEmpty(destinationActivityEntityId, nameof(destinationActivityEntityId));
            this.LinkType = linkType;
            this.LinkStreamType = linkStreamType;
        }

        /// <summary>
        /// Gets or sets the condition regulating a link traversal. Conditions must be specified on links that have ConditionalImmediate or ConditionalLooped LinkType.
        /// </summary>
        /// <value>
        /// The condition.
        /// </value>
        /// <exception cref="ArgumentNullException">value</exception>
        /// <exception cref="System.ArgumentNullException">value</exception>
        public Condition Condition
        {
            get => this.condition;
            // Null is rejected, so Condition and EffectiveCondition never have to handle a missing
            // condition after construction. A plain string can be assigned here through the
            // implicit conversion, and the result is an enabled condition.
            set => this.condition = Ensure.Any.IsNotNull(value, nameof(value));
        }
        /// <summary>
        /// Gets the condition regulating a link traversal, or null if Condition.Mode is Disabled. Conditions must be specified on links that have ConditionalImmediate or ConditionalLooped LinkType.
        /// </summary>
        /// <value>
        /// The condition.
        /// </value>
        public string EffectiveCondition
        {
            // A disabled condition reports null even when an expression is stored, so a condition
            // can be switched off and on again without losing its text.
            get => this.Condition.Mode == ConditionMode.Enabled ? this.Condition.Expression : null;
        }
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description, or null if there isn't one.
        /// </value>
        public string Description { get; set; }
        /// <summary>
        /// Gets the destination activity entity Id.
        /// </summary>
        /// <value>
        /// The destination activity entity Id.
        /// </value>
        public string DestinationActivityEntityId { get; private set; }
        /// <summary>
        /// Gets or sets type of the link stream.
        /// </summary>
        /// <value>
        /// Type of the link stream.
        /// </value>
        public LinkStreamType LinkStreamType
        {
            // A nullable backing field that is still unset reads as 0 and is stored as 0. This
            // fills the gap when serialized data left the field out. Stream type 0 is whatever
            // LinkStreamType member has value 0.
            get => (LinkStreamType)(this.linkStreamType ?? (this.linkStreamType = 0));
            set => this.linkStreamType = (int)value;
        }

        /// <summary>
        /// Gets or sets the type of the link traversal.
        /// </summary>
        /// <value>
        /// The link type.
        /// </value>
        public LinkType LinkType { get; private set; }

        /// <summary>
        /// Gets the source activity entity Id.
        /// </summary>
        /// <value>
        /// The source activity entity Id.
        /// </value>
        public string SourceActivityEntityId { get; private set; }
    }

    /// <summary>
    /// Represents a parameter of a Graph runbook.
    /// </summary>
    [Serializable]
    public class Parameter : IParameter, IEntityWithDescription
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Parameter" /> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <exception cref="System.ArgumentException">name</exception>
        public Parameter(string name)
            : this(new ParameterName(name))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Parameter" /> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <exception cref="ArgumentException">name</exception>
        /// <exception cref="System.ArgumentException">name</exception>
        public Parameter(ParameterName name)
        {
            // The name is not checked here. Any validation happens only inside ParameterName.
            Name = name;
            // Parameters start out optional. A required parameter needs Optional set to false
            // explicitly.
            Optional = true;
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description, or null if there isn't one.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the default value of the parameter.
        /// </summary>
        /// <value>
        /// The default value.
        /// </value>
        public object DefaultValue { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public ParameterName Name { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this parameter is optional.
        /// </summary>
        /// <value>
        ///   <c>true</c> if optional; otherwise, <c>false</c>.
        /// </value>
        public bool Optional { get; set; }

        /// <summary>
        /// Gets or sets the name of the parameter type.
        /// </summary>
        /// <value>
        /// The name of the desirable parameter type.
        /// </value>
        public string TypeName { get; set; }
    }

    /// <summary>
    /// Represents an activity parameters collection.
    /// </summary>
    [Serializable]
    public class ActivityParameters : Dictionary<ParameterName, IValueDescriptor>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ActivityParameters"/> class.
        /// </summary>
        public ActivityParameters()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivityParameters"/> class.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">name;value</exception>
        /// <param name="dictionary">The dictionary.</param>
        public ActivityParameters(IDictionary<ParameterName, IValueDescriptor> dictionary)
            : base(dictionary)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivityParameters"/> class.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> to populate with data.</param>
        /// <param name="context">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext"></see>) for this serialization.</param>
        /// <exception cref="PlatformNotSupportedException">The current platform must implement the System.Runtime.Serialization.ISerializable interface.-or-The runtime (see <see cref="P:System.Runtime.Serialization.SerializationInfo.AssemblyName"></see>) or type (see <see cref="P:System.Runtime.Serialization.SerializationInfo.FullTypeName"></see>) for the source is not specified.- or - The current stack frame does not have the System.Runtime.Serialization.Formatters.SerializationFormatter permission.</exception>
        protected ActivityParameters(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    #endregion

    #region Activities

    /// <summary>
    /// Represents an activity of a Graph runbook.
    /// </summary>
    [Serializable]
    public abstract class Activity : IActivity, IPositionedEntity, IEntityWithDescription
    {
        /// <summary>
        /// Accepts the specified visitor.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public abstract void Accept(IActivityVisitor visitor);

        /// <summary>
        /// Initializes a new instance of the <see cref="Activity"/> class.
        /// </summary>
        /// <param name="name"></param>
        protected Activity(string name)
            : this(name, StringUtilities.GenerateRandomString())
        {
            // This assignment repeats the chained constructor's, which has already rejected null
            // and empty names. The name also keeps the random entity Id generated in the chained
            // call.
            this.Name = Ensure.String.IsNotNull(name, nameof(name));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Activity"/> class.
        /// </summary>
        /// <param name="name">Activity's name.</param>
        /// <param name="entityId">Id of the entity.</param>
        protected Activity(string name, string entityId)
        {
            // Both the name and the Id must be non-empty. The Id is fixed after construction
            // because it has a private setter.
            this.Name = Ensure.String.IsNotNullOrEmpty(name, nameof(name));
            EntityId = Ensure.String.IsNotNullOrEmpty(entityId, nameof(entityId));
        }

        /// <summary>
        /// Gets a uniquely identifying entity Id.
        /// </summary>
        /// <value>
        /// The entity Id.
        /// </value>
        public string EntityId { get; private set; }

        /// <summary>
        /// Gets the activity name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public ActivityName Name { get; private set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description, or null if there isn't one.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets a visual X position if the activity, or 0 if not set.
        /// </summary>
        /// <value>
        /// The position X.
        /// </value>
        public int PositionX { get; set; }

        /// <summary>
        /// Gets or sets a visual Y position if the activity, or 0 if not set.
        /// </summary>
        /// <value>
        /// The position Y.
        /// </value>
        public int PositionY { get; set; }
    }

    /// <summary>
    /// Represents a loopable activity, i.e. an activity that can be configured to loop itself before completion.
    /// </summary>
    [Serializable]
    public abstract class LoopableActivity : Activity, ILoopable
    {
        private Condition loopExitCondition = new Condition();

        /// <summary>
        /// Initializes a new instance of the <see cref="LoopableActivity"/> class.
        /// </summary>
        protected LoopableActivity(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LoopableActivity"/> class.
        /// </summary>
        protected LoopableActivity(string name, string entityId)
            : base(name, entityId)
        {
        }

        /// <summary>
        /// Gets or sets the condition checked after each loop iteration to determine whether it should exit.
        /// </summary>
        /// <value>
        /// The loop exit condition.
        /// </value>
        public Condition LoopExitCondition
        {
            // If the field is null after deserialization, this replaces it with a Disabled
            // condition and stores that condition, so later reads return the same instance.
            get => (this.loopExitCondition = this.loopExitCondition ?? new Condition());
            // Null is rejected. To turn looping off, set Mode to Disabled instead of clearing the
            // condition.
            set => this.loopExitCondition = Ensure.Any.IsNotNull(value, nameof(value));
        }

        /// <summary>
        /// Gets the condition checked after each loop iteration to determine whether it should exit, or null if LoopExitCondition.Mode is Disabled.
        /// </summary>
        /// <value>
        /// The loop exit condition.
        /// </value>
        public string EffectiveLoopExitCondition
        {
            // This is null whenever the exit condition is disabled, regardless of the stored
            // expression.
            get => this.LoopExitCondition.Mode == ConditionMode.Enabled ? this.LoopExitCondition.Expression : null;
        }

        /// <summary>
        /// Gets or sets the loop delay, if applicable.
        /// </summary>
        /// <value>
        /// The loop delay, or null if the loop exit condition never evaluates to true (and the loop represents a ceaseless wait activity).
        /// </value>
        public IValueDescriptor LoopDelay { get; set; }
    }

    /// <summary>
    /// Represents an activity calling another runbook.
    /// </summary>
    [Serializable]
    public class InvokeRunbookActivity : InvocationActivity
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InvokeRunbookActivity"/> class.
        /// </summary>
        public InvokeRunbookActivity(string name, InvokeRunbookActivityType invokeRunbookActivityType)
            : base(name)
        {
            // The type must be non-null when constructed, but the public setter can still set it
            // to null later.
            RunbookActivityType = Ensure.Any.IsNotNull(invokeRunbookActivityType, nameof(invokeRunbookActivityType));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvokeRunbookActivity"/> class.
        /// </summary>
        public InvokeRunbookActivity(string name, InvokeRunbookActivityType invokeRunbookActivityType, string entityId)
            : base(name, entityId)
        {
            // This is the same null check as in the other constructor. The entity Id comes from
            // the caller instead of being generated.
            RunbookActivityType = Ensure.Any.IsNotNull(invokeRunbookActivityType, nameof(invokeRunbookActivityType));
        }

        /// <summary>
        /// Gets the information about the invocation activity's type.
        /// </summary>
        /// <value>
        /// Information about the invocation activity's type.
        /// </value>
        public override IInvocationActivityType InvocationActivityType => this.RunbookActivityType;

        /// <summary>
        /// Gets or sets the information about the invoked runbook's type.
        /// </summary>
        /// <value>
        /// Information about the invoked runbook's type.
        /// </value>
        public InvokeRunbookActivityType RunbookActivityType { get; set; }
    }

    /// <summary>
    /// Represents an activity calling a PowerShell command.
    /// </summary>
    /// <seealso cref="Evmeto.Azure.GraphRunbook.Model.InvocationActivity" />
    [Serializable]
    public class CommandActivity : InvocationActivity
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommandActivity"/> class.
        /// </summary>
        public CommandActivity(string name, CommandActivityType commmandActivityType)
            : base(name)
        {
            // The type must be non-null when constructed, but the public setter does not re-check
            // it.
            CommandType = Ensure.Any.IsNotNull(commmandActivityType, nameof(commmandActivityType));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandActivity"/> class.
        /// </summary>
        public CommandActivity(string name, CommandActivityType commmandActivityType, string entityId)
            : base(name, entityId)
        {
            CommandType = Ensure.Any.IsNotNull(commmandActivityType, nameof(commmandActivityType));
        }

        /// <summary>
        /// Gets or sets the type of the command.
        /// </summary>
        /// <value>
        /// The type of the command.
        /// </value>
        public CommandActivityType CommandType { get; set; }


        /// <summary>
        /// Gets the information about the invocation activity's type.
        /// </summary>
        /// <value>
        /// Information about the invocation activity's type.
        /// </value>
        public override IInvocationActivityType InvocationActivityType => this.CommandType;
    }


    /// <summary>
    /// Represents an activity containing a PowerShell inline script.
    /// </summary>
    [Serializable]
    public class InlineScriptActivity : LoopableActivity, IInlineScriptActivity
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InlineScriptActivity"/> class.
        /// </summary>
        public InlineScriptActivity(string name)
            : base(name)
        {
            // Each activity gets its own empty parameter dictionary, so callers can add entries
            // without checking for null first.
            Parameters = new ActivityParameters();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InlineScriptActivity"/> class.
        /// </summary>
        public InlineScriptActivity(string name, string entityId)
            : base(name, entityId)
        {
            Parameters = new ActivityParameters();
        }

        /// <summary>
        /// Accepts the specified visitor.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public override void Accept(IActivityVisitor visitor)
        {
            // This dispatches to the visitor overload for InlineScriptActivity.
            visitor.Visit(this);
        }

        /// <summary>
        /// Gets or sets a value indicating whether to checkpoint (save a state) of this activity upon completion.
        /// </summary>
        /// <value>
        /// <c>true</c> if checkpoint completion; otherwise, <c>false</c>.
        /// </value>
        public bool CheckpointAfter { get; set; }

        /// <summary>
        /// Gets or sets the script to execute.
        /// </summary>
        /// <value>
        /// The script block.
        /// </value>
        public string ScriptBlock { get; set; }


        /// <summary>
        /// Gets or sets the custom parameters.
        /// </summary>
        /// <value>
        /// The custom parameters.
        /// </value>
        public string CustomParameters { get; set; }

        /// <summary>
        /// Gets the dictionary of activity's input parameter values, with the key being the parameter name and the value being the parameter value descriptor.
        /// </summary>
        /// <value>
        /// The dictionary of activity's input parameter values.
        /// </value>
        public IDictionary<ParameterName, IValueDescriptor> Parameters { get; set; }


    }

    /// <summary>
    /// Represents an activity that cannot do anything and only links other activities together. It can be useful for making a visual link graph easier to comprehend.
    /// </summary>
    [Serializable]
    public class JunctionActivity : Activity, IJunctionActivity
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="JunctionActivity"/> class.
        /// </summary>
        public JunctionActivity(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JunctionActivity"/> class.
        /// </summary>
        public JunctionActivity(string name, string entityId)
            : base(name, entityId)
        {
        }

        /// <summary>
        /// Accepts the specified visitor.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public override void Accept(IActivityVisitor visitor)
        {
            // This dispatches to the visitor overload for JunctionActivity.
            visitor.Visit(this);
        }

        /// <summary>
        /// Gets or sets a value indicating whether to checkpoint (save a state) of this activity upon completion.
        /// </summary>
        /// <value>
        /// <c>true</c> if checkpoint completion; otherwise, <c>false</c>.
        /// </value>
        public bool CheckpointAfter { get; set; }
    }

    /// <summary>
    /// Represents an activity that executes an arbitrary command.
    /// </summary>
    [Serializable]
    public abstract class InvocationActivity : LoopableActivity, IInvocationActivity
    {
        /// <summary>
        /// Gets the information about the invocation activity's type.
        /// </summary>
        /// <value>
        /// Information about the invocation activity's type.
        /// </value>
        public abstract IInvocationActivityType InvocationActivityType { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvocationActivity"/> class.
        /// </summary>
        protected InvocationActivity(string name)
            : base(name)
        {
            // Each invocation activity starts with its own empty parameter dictionary. Its keys
            // are ParameterName values, so how they compare depends on ParameterName's equality.
            Parameters = new ActivityParameters();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvocationActivity"/> class.
        /// </summary>
        protected InvocationActivity(string name, string entityId)
            : base(name, entityId)
        {
            Parameters = new ActivityParameters();
        }

        /// <summary>
        /// Gets or sets the name of the parameter set.
        /// </summary>
        /// <value>
        /// The name of the parameter set.
        /// </value>
        public string ParameterSetName { get; set; }

        /// <summary>
        /// Accepts the specified visitor.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public override void Accept(IActivityVisitor visitor)
        {
            // This dispatches on the static type InvocationActivity. Command and runbook
            // invocations go through the same overload, and the visitor can tell them apart
            // through InvocationActivityType.
            visitor.Visit(this);
        }

        /// <summary>
        /// Gets or sets a value indicating whether to checkpoint (save a state) of this activity upon completion.
        /// </summary>
        /// <value>
        /// <c>true</c> if checkpoint completion; otherwise, <c>false</c>.
        /// </value>
        public bool CheckpointAfter { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether PowerShell exceptions emitted by the activity should fail it. These exceptions will always cause fail if <see cref="ExceptionsToErrors"/> is not set, regardless of Error Action configuration or authoring.
        /// </summary>
        /// <value>
        /// <c>true</c> if exceptions will cause the activity to fail; otherwise, <c>false</c>.
        /// </value>
        public bool ExceptionsToErrors { get; set; }

        /// <summary>
        /// Gets or sets the custom parameters.
        /// </summary>
        /// <value>
        /// The custom parameters.
        /// </value>
        public string CustomParameters { get; set; }


        /// <summary>
        /// Gets the dictionary of activity's input parameter values, with the key being the parameter name and the value being the parameter value descriptor.
        /// </summary>
        /// <value>
        /// The dictionary of activity's input parameter values.
        /// </value>
        public IDictionary<ParameterName, IValueDescriptor> Parameters { get; set; }
    }
    #endregion

    #region Other Entities

    /// <summary>
    /// Represents a condition regulating a link traversal.
    /// </summary>
    [Serializable]
    public class Condition
    {
        private string expression;

        /// <summary>
        /// Initializes a new instance of the <see cref="Condition"/> class.
        /// </summary>
        public Condition()
        {
            // The default is a Disabled condition with an empty expression, never null, so
            // Expression can be read without a null check.
            this.expression = string.Empty;
            Mode = ConditionMode.Disabled;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Condition"/> class.
        /// </summary>
        /// <param name="expression"></param>
        public Condition(string expression)
        {
            // Passing an expression enables the condition immediately. An empty string is
            // accepted.
            this.expression = Ensure.Any.IsNotNull(expression, nameof(expression));
            Mode = ConditionMode.Enabled;
        }

        /// <summary>
        /// Gets or sets the condition expression.
        /// </summary>
        /// <value>
        /// The condition expression. Setting null keeps the current expression.
        /// </value>
        public string Expression
        {
            get => this.expression;
            // Assigning null keeps the old expression instead of clearing it. The null check can
            // only fail if the stored expression is also null.
            set => this.expression = Ensure.Any.IsNotNull(value ?? this.expression, nameof(value));
        }

        /// <summary>
        /// Implicit conversion from string to condition.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>Condition</returns>
        public static implicit operator Condition(string expression)
        {
            // A null string throws ArgumentNullException from the constructor instead of producing
            // a null Condition.
            return new Condition(expression);
        }

        /// <summary>
        /// Gets or sets the condition mode.
        /// </summary>
        /// <value>
        /// The condition mode.
        /// </value>
        public ConditionMode Mode { get; set; }
    }

    /// <summary>
    /// Represents a comment used in a Graph runbook.
    /// </summary>
    [Serializable]
    public class Comment : IPositionedEntity
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Comment"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <exception cref="ArgumentException">name</exception>
        public Comment(string name)
            : this(name, StringUtilities.GenerateRandomString())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Comment"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="entityId">The entity Id.</param>
        public Comment(string name, string entityId)
        {
            // The entity Id must contain more than whitespace. The name is not checked and may be
            // null.
            if (string.IsNullOrWhiteSpace(entityId)) throw new ArgumentException(Resources.CommentEntityIdIsRequired, nameof(entityId));

            this.Name = name;
            this.EntityId = entityId;
        }

        /// <summary>
        /// Gets or sets the entity identifier.
        /// </summary>
        /// <value>
        /// The entity identifier.
        /// </value>
        public string EntityId { get; set; }
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        public string Text { get; set; }

        /// <summary>
        /// Optional. Gets or sets a visual X position to be assigned to the comment, or 0 if not set.
        /// </summary>
        /// <value>
        /// The position X.
        /// </value>
        public int PositionX { get; set; }

        /// <summary>
        /// Optional. Gets or sets a visual Y position to be assigned to the comment, or 0 if not set.
        /// </summary>
        /// <value>
        /// The position Y.
        /// </value>
        public int PositionY { get; set; }
    }

    /// <summary>
    /// Describes a PowerShell command used in a Graph runbook.
    /// </summary>
    [Serializable]
    public class CommandActivityType : ICommandActivityType
    {
        /// <summary>
        /// Gets or sets a list of the command's input parameter sets.
        /// </summary>
        /// <value>
        /// The input parameter sets.
        /// </value>
        public IEnumerable<ParameterSet> InputParameterSets { get; set; }

        /// <summary>
        /// Gets or sets the name of the command's module.
        /// </summary>
        /// <value>
        /// The name of the module.
        /// </value>
        public string ModuleName { get; set; }

        /// <summary>
        /// Accepts the specified visitor.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public void Accept(IInvocationActivityTypeVisitor visitor)
        {
            // This dispatches to the visitor overload for command types.
            visitor.Visit(this);
        }

        /// <summary>
        /// Gets or sets the name of the command.
        /// </summary>
        /// <value>
        /// The name of the command.
        /// </value>
        public string CommandName { get; set; }
    }

    /// <summary>
    /// Describes a PowerShell runbook invoked by a Graph runbook.
    /// </summary>
    [Serializable]
    public class InvokeRunbookActivityType : IInvokeRunbookActivityType
    {
        /// <summary>
        /// Gets or sets a list of the command's input parameter sets.
        /// </summary>
        /// <value>
        /// The input parameter sets.
        /// </value>
        public IEnumerable<ParameterSet> InputParameterSets { get; set; }

        /// <summary>
        /// Accepts the specified visitor.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public void Accept(IInvocationActivityTypeVisitor visitor)
        {
            // This dispatches to the visitor overload for runbook invocation types.
            visitor.Visit(this);
        }

        /// <summary>
        /// Gets or sets the name of the command.
        /// </summary>
        /// <value>
        /// The name of the command.
        /// </value>
        public string CommandName { get; set; }
    }

    /// <summary>
    /// Represents an Azure Automation certificate asset value.
    /// </summary>
    [Serializable]
    public class AutomationCertificateValueDescriptor : IAutomationCertificateValueDescriptor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AutomationCertificateValueDescriptor"/> class.
        /// </summary>
        public AutomationCertificateValueDescriptor(string certificateName)
            : this(new AutomationAssetName(certificateName))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AutomationCertificateValueDescriptor"/> class.
        /// </summary>
        public AutomationCertificateValueDescriptor(AutomationAssetName certificateName)
        {
            // The string overload builds an AutomationAssetName first, so any checks that type
            // makes on the name run before this null check.
            CertificateName = Ensure.Any.IsNotNull(certificateName, nameof(certificateName));
        }

        /// <summary>
        /// Gets the certificate asset name.
        /// </summary>
        /// <value>
        /// The name of the certificate.
        /// </value>
        public AutomationAssetName CertificateName { get; private set; }

        /// <summary>
        /// Accepts the specified visitor.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public void Accept(IValueDescriptorVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// Represents an Azure Automation connection asset value.
    /// </summary>
    [Serializable]
    public class AutomationConnectionValueDescriptor : IAutomationConnectionValueDescriptor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AutomationConnectionValueDescriptor"/> class.
        /// </summary>
        public AutomationConnectionValueDescriptor(string connectionName)
            : this(new AutomationAssetName(connectionName))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AutomationConnectionValueDescriptor"/> class.
        /// </summary>
        public AutomationConnectionValueDescriptor(AutomationAssetName connectionName)
        {
            // Unlike the sibling descriptors, no parameter name is passed, so the exception comes
            // without a named parameter.
            ConnectionName = Ensure.Any.IsNotNull(connectionName);
        }

        /// <summary>
        /// Gets the connection asset name.
        /// </summary>
        /// <value>
        /// The name of the connection.
        /// </value>
        public AutomationAssetName ConnectionName { get; private set; }

        /// <summary>
        /// Accepts the specified visitor.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public void Accept(IValueDescriptorVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// Represents an Azure Automation credential asset value.
    /// </summary>
    [Serializable]
    public class AutomationCredentialValueDescriptor : IAutomationCredentialValueDescriptor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AutomationCredentialValueDescriptor"/> class.
        /// </summary>
        public AutomationCredentialValueDescriptor(string credentialName)
            : this(new AutomationAssetName(credentialName))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AutomationCredentialValueDescriptor"/> class.
        /// </summary>
        public AutomationCredentialValueDescriptor(AutomationAssetName credentialName)
        {
            // The credential is referred to only by asset name. The descriptor never holds the
            // credential value itself.
            CredentialName = Ensure.Any.IsNotNull(credentialName, nameof(credentialName));
        }

        /// <summary>
        /// Gets the credential asset name.
        /// </summary>
        /// <value>
        /// The name of the credential.
        /// </value>
        public AutomationAssetName CredentialName { get; private set; }

        /// <summary>
        /// Accepts the specified visitor.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public void Accept(IValueDescriptorVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// Represents an Azure Automation variable asset value.
    /// </summary>
    [Serializable]
    public class AutomationVariableValueDescriptor : IAutomationVariableValueDescriptor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AutomationVariableValueDescriptor"/> class.
        /// </summary>
        public AutomationVariableValueDescriptor(string variableName)
            : this(new AutomationAssetName(variableName))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AutomationVariableValueDescriptor"/> class.
        /// </summary>
        public AutomationVariableValueDescriptor(AutomationAssetName variableName)
        {
            VariableName = Ensure.Any.IsNotNull(variableName, nameof(variableName));
        }

        /// <summary>
        /// Gets the variable asset name.
        /// </summary>
        /// <value>
        /// The name of the variable.
        /// </value>
        public AutomationAssetName VariableName { get; private set; }

        /// <summary>
        /// Accepts the specified visitor.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public void Accept(IValueDescriptorVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// Represents an activity output value.
    /// </summary>
    [Serializable]
    public class ActivityOutputValueDescriptor : IActivityOutputValueDescriptor
    {
        private int? streamType;

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivityOutputValueDescriptor"/> class.
        /// </summary>
        /// <param name="activityName">Name of the activity.</param>
        public ActivityOutputValueDescriptor(string activityName)
            : this(activityName, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivityOutputValueDescriptor"/> class.
        /// </summary>
        /// <param name="activityName">Name of the activity.</param>
        public ActivityOutputValueDescriptor(ActivityName activityName)
            : this(activityName, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivityOutputValueDescriptor"/> class.
        /// </summary>
        public ActivityOutputValueDescriptor(string activityName, IEnumerable<string> fieldPath)
            : this(new ActivityName(activityName), fieldPath)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivityOutputValueDescriptor"/> class.
        /// </summary>
        public ActivityOutputValueDescriptor(ActivityName activityName, IEnumerable<string> fieldPath)
        {
            // A null field path means the whole output is referenced. An empty sequence is kept as
            // given, and it is not turned into null.
            this.ActivityName = Ensure.Any.IsNotNull(activityName, nameof(activityName));
            // The sequence is stored by reference and is not copied, so a lazy or mutable source
            // can change what the path later enumerates to.
            FieldPath = fieldPath;
        }

        /// <summary>
        /// Gets the name of the activity whose output is being referenced.
        /// </summary>
        /// <value>
        /// The name of the activity.
        /// </value>
        public ActivityName ActivityName { get; private set; }

        /// <summary>
        /// If the activity whose output is being referenced emits an object and only a part of this object needs to be retrieved, contains the hierarchy of this object's properties, each being a parent of the next. If no output part needs to be retrieved, returns null.
        /// </summary>
        /// <value>
        /// The output reference field path.
        /// </value>
        public IEnumerable<string> FieldPath { get; private set; }

        /// <summary>
        /// Gets or sets the type of the activity's stream whose output is being referenced.
        /// </summary>
        /// <value>
        /// The type of the activity's stream whose output is being referenced.
        /// </value>
        public LinkStreamType StreamType
        {
            // An unset stream type reads as 0 and is stored as 0, just like Link.LinkStreamType.
            get => (LinkStreamType)(this.streamType ?? (this.streamType = 0));
            set => this.streamType = (int)value;
        }

        /// <summary>
        /// Accepts the specified visitor.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public void Accept(IValueDescriptorVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// Represents an empty string constant value.
    /// </summary>
    [Serializable]
    public class EmptyStringConstantValueDescriptor : IConstantValueDescriptor
    {
        /// <summary>
        /// Gets the empty string constant value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public object Value => string.Empty;

        /// <summary>
        /// Accepts the specified visitor.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public void Accept(IValueDescriptorVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// Represents a null constant value.
    /// </summary>
    [Serializable]
    public class NullConstantValueDescriptor : IConstantValueDescriptor
    {
        /// <summary>
        /// Gets the null constant value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public object Value => null;
        /// <summary>
        /// Accepts the specified visitor.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public void Accept(IValueDescriptorVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// Represents a constant value.
    /// </summary>
    [Serializable]
    public class ConstantValueDescriptor : IConstantValueDescriptor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConstantValueDescriptor"/> class.
        /// </summary>
        /// <param name="value">The value.</param>
        public ConstantValueDescriptor(object value)
        {
            // Null is allowed here. NullConstantValueDescriptor also represents null, as its own
            // descriptor type.
            Value = value;
        }

        /// <summary>
        /// Gets the constant value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public object Value { get; private set; }

        /// <summary>
        /// Accepts the specified visitor.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public void Accept(IValueDescriptorVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// Represents a named set of command parameters.
    /// </summary>
    [Serializable]
    public class ParameterSet
    {
        /// <summary>
        /// Gets or sets the name of the parameter set.
        /// </summary>
        /// <value>
        /// The name of the parameter set.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the name of the parameter set output type if applicable.
        /// </summary>
        /// <value>
        /// The name of the output type.
        /// </value>
        public string OutputTypeName { get; set; }

        /// <summary>
        /// Gets or sets an enumerable containing the parameters.
        /// </summary>
        /// <value>
        /// The parameters.
        /// </value>
        public IEnumerable<Parameter> Parameters { get; set; }
    }
    #endregion
}
