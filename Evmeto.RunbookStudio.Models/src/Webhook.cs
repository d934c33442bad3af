using System;
using System.Collections.Generic;
using Sqo.Attributes;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// A webhook that starts a runbook of an automation account.
    /// </summary>
    public sealed class Webhook : CloudResource
    {
        private Dictionary<string, string> _parameters;

        /// <summary>
        /// Initializes a new instance of the <see cref="Webhook"/> class.
        /// </summary>
        public Webhook()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Webhook"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="parentId">The id of the automation account.</param>
        public Webhook(string name, Guid parentId) : base(name, parentId)
        {
        }

        /// <summary>
        /// Gets or sets the URI; the cloud returns it only when the webhook is created.
        /// </summary>
        [Text]
        public string Uri { get; set; }

        /// <summary>
        /// Gets or sets the name of the runbook the webhook starts.
        /// </summary>
        [Text]
        public string RunbookName { get; set; }

        /// <summary>
        /// Gets or sets the hybrid worker group the runbook runs on; Azure or null for the cloud.
        /// </summary>
        [Text]
        public string RunOn { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the webhook is enabled.
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Gets or sets the time the webhook expires.
        /// </summary>
        public DateTimeOffset? ExpiryTime { get; set; }

        /// <summary>
        /// Gets or sets the runbook parameters, by name.
        /// </summary>
        public Dictionary<string, string> Parameters
        {
            get => _parameters ?? (_parameters = new Dictionary<string, string>());
            set => _parameters = value;
        }

        /// <inheritdoc />
        public override void Accept(ICloudResourceVisitor visitor) => visitor.Visit(this);
    }
}
