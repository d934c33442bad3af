using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// A 'command' activity.
    /// </summary>
    public sealed class CommandActivity : ParameterizedActivity
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommandActivity"/> class.
        /// </summary>
        /// <param name="activityType">The command activity type that defines this activity.</param>
        /// <param name="id">Optional. The activity identifier.</param>
        [JsonConstructor]
        public CommandActivity(CommandActivityType activityType, string id = null) 
            : base(id)
        {
            // ActivityType is checked before Name reads from it, so a null type fails with an
            // argument error.
            ActivityType = EnsureThat.Ensure.Any.IsNotNull(activityType, nameof(activityType));
            Name = activityType.CommandName;

            // Uses the command's default set, with the same fallbacks as GetDefaultParameterSet.
            ParameterSet = activityType.GetDefaultParameterSet()?.Name;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandActivity"/> class.
        /// </summary>
        /// <param name="other">An instance of <see cref="CommandActivity"/> to copy.</param>
        public CommandActivity(CommandActivity other)
            : base(other)
        {
            EnsureThat.EnsureArg.IsNotNull(other, nameof(other));

            // The activity type is deep-copied, so editing the copy's parameter sets leaves the
            // original unchanged.
            ActivityType = new CommandActivityType(other.ActivityType);
            ParameterSet = other.ParameterSet;
        }

        /// <summary>
        /// Gets a <see cref="CommandActivityType"/> that defines this activity.
        /// </summary>
        public CommandActivityType ActivityType { get; }

        /// <summary>
        /// Gets the name of the parameter set used by this activity.
        /// </summary>
        public string ParameterSet { get; set; }

        /// <summary>
        /// Accepts an <see cref="IActivityVisitor"/>.
        /// </summary>
        /// <param name="visitor">A visitor.</param>
        public override void Accept(IActivityVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// Accepts an <see cref="IActivityVisitor{T}" />.
        /// </summary>
        /// <typeparam name="T">The visitor return type.</typeparam>
        /// <param name="visitor">The visitor.</param>
        /// <returns>
        /// The result of visiting this <see cref="Activity" /> instance.
        /// </returns>
        public override T Accept<T>(IActivityVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <summary>
        /// Creates a deep copy of this instance.
        /// </summary>
        public override RunbookElement Copy()
        {
            return new CommandActivity(this);
        }

        /// <summary>
        /// Gets a <see cref="Parameter"/> by its id.
        /// The parameter set selected by <see cref="CommandActivity.ParameterSet"/> is checked.
        /// </summary>
        /// <param name="id">The parameter id.</param>
        /// <param name="parameter">The parameter.</param>
        /// <returns>True if the activity specifies a parameter with this id; otherwise, false.</returns>
        public override bool TryGetParameter(string id, out Parameter parameter)
        {
            // Names are compared with ==, which is ordinal and case-sensitive; if no set has that
            // name the result is false.
            var parameterSet = ActivityType.ParameterSets.FirstOrDefault(x => x.Name == ParameterSet);
            // Only the selected set is searched, so a parameter that exists only in another set is
            // not found.
            parameter = parameterSet?.Parameters.FirstOrDefault(x => x.Id == id);

            return parameter != null;
        }
    }
}
