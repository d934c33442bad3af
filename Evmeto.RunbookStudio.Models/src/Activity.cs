using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// A runbook activity such as a command, snapshot, or output stream activity
    /// </summary>
    public abstract class Activity : RunbookElement
    {
        public abstract void Accept(IActivityVisitor visitor);

        public abstract T Accept<T>(IActivityVisitor<T> visitor);

        protected Activity(string id = null) : base(id)
        {
        }

        /// <summary>
        /// Position is a nullable struct, so the copy gets its own value.
        /// </summary>
        protected Activity(Activity other) : base(other)
        {
            EnsureThat.Ensure.Any.IsNotNull(other, nameof(other));

            IsCheckpoint = other.IsCheckpoint;
            Position = other.Position;
        }

        /// <summary>
        /// Activity should be saved as a checkpoint
        /// </summary>
        public bool IsCheckpoint { get; set; }

        /// <summary>
        /// Canvas position is used to display activities in a relative location to aid
        /// in clean presentation of the graphics flow
        /// </summary>
        public System.Windows.Point? Position { get; set; }

        /// <summary>
        /// Returns a collection of activities that precede this activity.
        /// </summary>
        public IEnumerable<Activity> FindAncestors()
        {
            // An activity not attached to a runbook yields an empty sequence rather than null.
            return Runbook?.FindAncestors(this) ?? Array.Empty<Activity>();
        }

        /// <summary>
        /// Returns true if this activity is sequence connected from the given activity
        /// </summary>
        public bool HasSequenceFrom(Activity ancestor)
        {
            // Returns false when the activity is not attached to a runbook.
            return Runbook?.HasSequenceFrom(ancestor, this) ?? false;
        }

        /// <summary>
        /// Returns true if this activity is pipeline connected from the given activity
        /// </summary>
        public bool HasPipelineFrom(Activity ancestor)
        {
            // Returns false when the activity is not attached to a runbook.
            return Runbook?.HasPipelineFrom(ancestor, this) ?? false;
        }

        /// <summary>
        /// Returns a collection of links coming into this activity
        /// </summary>
        [JsonIgnore]
        public IEnumerable<ActivityLink> IncomingLinks
        {
            // Requires Runbook to be set; unlike the methods above, there is no fallback for a
            // detached activity. Derived from the runbook and kept out of JSON.
            get { return Runbook.GetIncomingLinks(this); }
        }

        /// <summary>
        /// Returns a collection of links going out of this activity
        /// </summary>
        [JsonIgnore]
        public IEnumerable<ActivityLink> OutgoingLinks
        {
            // Requires Runbook to be set, as for IncomingLinks.
            get { return Runbook.GetOutgoingLinks(this); }
        }

        /// <summary>
        /// Compares activities by their Id
        /// </summary>
        public static readonly IEqualityComparer<Activity> IdComparer = new ActivitySameId();
    }
}
