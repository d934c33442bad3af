using Sqo.Attributes;
using System;
using System.Collections.Generic;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// Job schedule represents the act of associating a schedule and a runbook, and is comparable to an activity link.
    /// </summary>
    public sealed class JobSchedule : CloudResource
    {
        /// <summary>
        /// Does not chain a base constructor, so LocalModifiedTime stays null. The name is the id
        /// in "D" format.
        /// </summary>
        public JobSchedule(Guid id, Guid parentId)
        {
            Id = id;
            Name = id.ToString("D");
            ParentId = parentId;
            SyncStatus = SyncStatus.CreatedOnPrem;
        }

        public JobSchedule() { }

        /// <summary>
        /// Contains the schedule parameters if any
        /// </summary>
        public Dictionary<string, string> Parameters
        {
            // Created on first read, so the getter never returns null, even after null was
            // assigned.
            get { return _parameters ?? (_parameters = new Dictionary<string, string>()); }
            set { _parameters = value; }
        }

        /// <summary>
        /// Name of a runbook
        /// </summary>
        [Text]
        public string RunbookName { get; set; }

        /// <summary>
        /// Name of a <see cref="HybridWorkerGroup"/>
        /// </summary>
        [Text]
        public string RunOn { get; set; }

        /// <summary>
        /// Name of the associated schedule
        /// </summary>
        [Text]
        public string ScheduleName { get; set; }

        /// <summary>
        /// Dispatches to the JobSchedule overload. A null visitor throws NullReferenceException.
        /// </summary>
        public override void Accept(ICloudResourceVisitor visitor)
        {
            visitor.Visit(this);
        }

        private Dictionary<string, string> _parameters;
    }
}
