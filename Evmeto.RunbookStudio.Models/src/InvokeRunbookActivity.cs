/*
 * Defines an activity that invokes another runbook, described by an InvokeRunbookActivityType.
 * When constructed from a type, it takes its display name from the type's CommandName. Parameter
 * lookup goes to the type's parameter list, and copying duplicates the type so the two activities
 * do not share it.
 */
namespace Evmeto.RunbookStudio.Models
{
    using System.Linq;
    using EnsureThat;
    using Newtonsoft.Json;

    public sealed class InvokeRunbookActivity : ParameterizedActivity
    {
        [JsonConstructor]
        public InvokeRunbookActivity(InvokeRunbookActivityType activityType, string id = null) : base(id)
        {
            EnsureArg.IsNotNull(activityType, nameof(activityType));
            Name = activityType.CommandName;
            ActivityType = activityType;
        }

        public InvokeRunbookActivity(InvokeRunbookActivity other):base(other)
        {
            EnsureArg.IsNotNull(other, nameof(other));
            // Copying through InvokeRunbookActivityType's copy constructor gives this activity its
            // own Parameters list with copied Parameter objects.
            ActivityType = new InvokeRunbookActivityType(other.ActivityType);
        }

        /// <summary>
        /// Get-only, so it is set only by the two constructors; Json.NET supplies it through the
        /// activityType argument of the JsonConstructor.
        /// </summary>
        public InvokeRunbookActivityType ActivityType { get;  }

        public override void Accept(IActivityVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override T Accept<T>(IActivityVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        public override Models.RunbookElement Copy()
        {
            return new InvokeRunbookActivity(this);
        }

        /// <summary>
        /// Compares Ids with ==, which is exact and case-sensitive, and returns false with a null
        /// parameter when none matches.
        /// </summary>
        public override bool TryGetParameter(string id, out Parameter parameter)
        {
            parameter = ActivityType.Parameters.FirstOrDefault(x => x.Id == id);
            return parameter != null;
        }
    }
}
