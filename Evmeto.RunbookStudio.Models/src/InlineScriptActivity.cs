/*
 * Defines an activity that holds a script block and custom parameters as strings, plus an
 * ExceptionsToErrors flag. It gets loop settings from LoopableActivity and takes part in visitor
 * dispatch and copying like the other activities.
 */
namespace Evmeto.RunbookStudio.Models
{
    using Common.Extensions;
    using EnsureThat;
    using Newtonsoft.Json;

    public sealed class InlineScriptActivity : LoopableActivity, IExceptionHandling
    {
        [JsonConstructor]
        public InlineScriptActivity(string id = null) : base(id)
        {
            Name = "Inline Script";
        }

        /// <summary>
        /// The base constructors copy the shared and loop settings first; the three values set here
        /// are strings and a bool, so sharing them with the source is harmless.
        /// </summary>
        public InlineScriptActivity(InlineScriptActivity other) : base(other)
        {
            EnsureArg.IsNotNull(other, nameof(other));
            CustomParameters = other.CustomParameters;
            ScriptBlock = other.ScriptBlock;
            ExceptionsToErrors = other.ExceptionsToErrors;
        }

        public string CustomParameters { get; set; }
        public string ScriptBlock { get; set; }
        public bool ExceptionsToErrors { get; set; }

        public override void Accept(IActivityVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override T Accept<T>(IActivityVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <summary>
        /// Copy returns a new instance built by the copy constructor, which is how
        /// GraphicalRunbook's copy constructor duplicates this activity.
        /// </summary>
        public override RunbookElement Copy()
        {
            return new InlineScriptActivity(this);
        }
    }
}
