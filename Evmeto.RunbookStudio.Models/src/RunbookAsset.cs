using System;
using System.Collections.Generic;
using System.Linq;
using EnsureThat;
using Sqo.Attributes;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// A runbook of an automation account: its published content and properties, and its draft.
    /// </summary>
    public sealed class RunbookAsset : CloudResource
    {
        private RunbookDraft _draft;
        private List<string> _outputTypes;
        private List<Parameter> _parameters;
        private Dictionary<string, string> _tags;

        /// <summary>
        /// Initializes a new instance of the <see cref="RunbookAsset"/> class.
        /// </summary>
        public RunbookAsset()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RunbookAsset"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="parentId">The id of the automation account.</param>
        public RunbookAsset(string name, Guid parentId) : base(name, parentId)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RunbookAsset"/> class as a deep copy that
        /// syncs as a new resource.
        /// </summary>
        /// <param name="other">The runbook to copy.</param>
        public RunbookAsset(RunbookAsset other) : base(other)
        {
            RunbookType = other.RunbookType;
            RunbookState = other.RunbookState;
            LastModifiedBy = other.LastModifiedBy;
            LogActivityTrace = other.LogActivityTrace;
            LogProgress = other.LogProgress;
            LogVerbose = other.LogVerbose;
            Content = other.Content == null ? null : new ValueHolder<string>(other.Content.Value);
            Draft = new RunbookDraft(other.Draft);
            OutputTypes = other.OutputTypes.ToList();
            Parameters = other.Parameters.Select(x => new Parameter(x)).ToList();
            Tags = new Dictionary<string, string>(other.Tags);
        }

        /// <summary>
        /// Gets or sets the runbook type.
        /// </summary>
        public RunbookType RunbookType { get; set; }

        /// <summary>
        /// Gets or sets the runbook state.
        /// </summary>
        public RunbookState RunbookState { get; set; }

        /// <summary>
        /// Gets or sets who last modified the runbook.
        /// </summary>
        [Text]
        public string LastModifiedBy { get; set; }

        /// <summary>
        /// Gets or sets when the runbook's activities are traced.
        /// </summary>
        public LogActivityTrace LogActivityTrace { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether progress records are logged.
        /// </summary>
        public bool LogProgress { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether verbose records are logged.
        /// </summary>
        public bool LogVerbose { get; set; }

        /// <summary>
        /// Gets or sets the content of the published version.
        /// </summary>
        public ValueHolder<string> Content { get; set; }

        /// <summary>
        /// Gets or sets the draft version.
        /// </summary>
        public RunbookDraft Draft
        {
            get => _draft ?? (_draft = new RunbookDraft());
            set => _draft = value;
        }

        /// <summary>
        /// Gets or sets the names of the types the published version outputs.
        /// </summary>
        public List<string> OutputTypes
        {
            get => _outputTypes ?? (_outputTypes = new List<string>());
            set => _outputTypes = value;
        }

        /// <summary>
        /// Gets or sets the input parameters of the published version.
        /// </summary>
        public List<Parameter> Parameters
        {
            get => _parameters ?? (_parameters = new List<Parameter>());
            set => _parameters = value;
        }

        /// <summary>
        /// Gets or sets the tags, by name.
        /// </summary>
        public Dictionary<string, string> Tags
        {
            get => _tags ?? (_tags = new Dictionary<string, string>());
            set => _tags = value;
        }

        /// <inheritdoc />
        public override void Accept(ICloudResourceVisitor visitor) => visitor.Visit(this);
    }
}
