/*
 * Defines an activity with no settings of its own beyond the base Activity. It starts with the
 * name "Junction" and supports visitor dispatch and copying like the other activities.
 */
namespace Evmeto.RunbookStudio.Models
{
    using Newtonsoft.Json;

    public sealed class JunctionActivity : Activity
    {
        [JsonConstructor]
        public JunctionActivity(string id = null) : base(id)
        {
            Name = "Junction";
        }

        public JunctionActivity(JunctionActivity other) : base(other)
        {
        }

        public override void Accept(IActivityVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override T Accept<T>(IActivityVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <summary>
        /// The copy constructor adds nothing, so a copy carries only what the base Activity copy
        /// constructor copies.
        /// </summary>
        public override RunbookElement Copy()
        {
            return new JunctionActivity(this);
        }
    }
}
