using System;
using System.Collections.Generic;
using System.Linq;
using EnsureThat;

namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// The draft version of a cloud runbook: its content, parameters and output types.
    /// </summary>
    public sealed class RunbookDraft
    {
        private List<string> _outputTypes;
        private List<Parameter> _parameters;

        /// <summary>
        /// Initializes a new instance of the <see cref="RunbookDraft"/> class.
        /// </summary>
        public RunbookDraft()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RunbookDraft"/> class as a deep copy.
        /// </summary>
        /// <param name="other">The draft to copy.</param>
        public RunbookDraft(RunbookDraft other)
        {
            Ensure.Any.IsNotNull(other, nameof(other));

            CloudCreationTime = other.CloudCreationTime;
            CloudModifiedTime = other.CloudModifiedTime;
            InEdit = other.InEdit;
            Content = other.Content == null ? null : new ValueHolder<string>(other.Content.Value);
            OutputTypes = other.OutputTypes.ToList();
            Parameters = other.Parameters.Select(x => new Parameter(x)).ToList();
        }

        /// <summary>
        /// Gets or sets the time the draft was created in the cloud.
        /// </summary>
        public DateTimeOffset? CloudCreationTime { get; set; }

        /// <summary>
        /// Gets or sets the time the draft was last modified in the cloud.
        /// </summary>
        public DateTimeOffset? CloudModifiedTime { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the draft is being edited.
        /// </summary>
        public bool InEdit { get; set; }

        /// <summary>
        /// Gets or sets the draft's content.
        /// </summary>
        public ValueHolder<string> Content { get; set; }

        /// <summary>
        /// Gets or sets the names of the types the draft outputs.
        /// </summary>
        public List<string> OutputTypes
        {
            get => _outputTypes ?? (_outputTypes = new List<string>());
            set => _outputTypes = value;
        }

        /// <summary>
        /// Gets or sets the draft's input parameters.
        /// </summary>
        public List<Parameter> Parameters
        {
            get => _parameters ?? (_parameters = new List<Parameter>());
            set => _parameters = value;
        }
    }
}
