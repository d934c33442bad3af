/*
 * Holds one connection between two runbook activities: the parent and child activity ids as
 * strings, the anchor point on each end, the link's type, stream and drawing style, a
 * dynamic-parameter flag and a condition. The copy constructor clones each field, and Copy returns
 * that clone through the RunbookElement override.
 */
using EnsureThat;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// A link making a connection between two activities on a runbook
    /// </summary>
    public sealed class ActivityLink : RunbookElement
    {
        [JsonConstructor]
        public ActivityLink(string id = null) : base(id)
        {
            LinkType = LinkType.Pipeline;
            LinkStreamType = LinkStreamType.Output;
            LinkStyle = LinkStyle.RightAngle;

            ChildActivityPoint = "Top";
            ParentActivityPoint = "Bottom";
        }

        public ActivityLink(ActivityLink other) : base(other)
        {
            EnsureArg.IsNotNull(other, nameof(other));

            ChildActivity = other.ChildActivity;
            ParentActivity = other.ParentActivity;
            ChildActivityPoint = other.ChildActivityPoint;
            ParentActivityPoint = other.ParentActivityPoint;
            LinkType = other.LinkType;
            LinkStreamType = other.LinkStreamType;
            LinkStyle = other.LinkStyle;
            IsDynamic = other.IsDynamic;
            // other.Condition is never null because its getter creates one on demand, so the copy
            // always gets its own ConditionalExpression rather than the original's instance.
            Condition = new ConditionalExpression(other.Condition);
        }

        public string ChildActivity { get; set; }

        public string ChildActivityPoint { get; set; }

        public ConditionalExpression Condition
        {
            // Created on first read as an empty, disabled expression; assigning null makes the
            // next read create a fresh one.
            get { return _conditionalExpression ?? (_conditionalExpression = new ConditionalExpression()); }
            set { _conditionalExpression = value; }
        }

        /// <summary>
        /// If IsDynamic is true, the link represents a dynamic parameter
        /// </summary>
        public bool IsDynamic { get; set; }

        public LinkStreamType LinkStreamType { get; set; }

        public LinkStyle LinkStyle { get; set; }

        public LinkType LinkType { get; set; }

        public string ParentActivity { get; set; }

        public string ParentActivityPoint { get; set; }

        public override RunbookElement Copy()
        {
            return new ActivityLink(this);
        }

        public override string ToString()
        {
            // A link with a null or empty Name shows as "Link".
            return string.IsNullOrEmpty(Name) ? "Link" : Name;
        }

        private ConditionalExpression _conditionalExpression;
    }
}
