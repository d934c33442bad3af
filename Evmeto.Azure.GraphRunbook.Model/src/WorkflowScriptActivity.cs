/*
 * Activity holding three script strings named Begin, Process and End, a list of output type names
 * and two flags. Visitors reach it through Accept, which calls the overload for this type.
 */
namespace Evmeto.Azure.GraphRunbook.Model
{
    using System;
    using System.Collections.Generic;
    using Evmeto.Azure.GraphRunbook.Model.ExecutableView;
    using Evmeto.Azure.GraphRunbook.Model.Utilities;

    [Serializable]
    public class WorkflowScriptActivity : LoopableActivity, IWorkflowScriptActivity
    {
        public WorkflowScriptActivity(string name) : base(name)
        {
        }

        public WorkflowScriptActivity(string name, string entityId)
            : base(name, entityId)
        {
        }

        /// <summary>
        /// Null until assigned, since nothing here creates the list.
        /// </summary>
        public List<string> OutputTypeNames { get; set; }

        public override void Accept(IActivityVisitor visitor)
        {
            visitor.Visit(this);
        }

        public bool CheckpointAfter { get; set; }

        public bool ExceptionsToErrors { get; set; }

        public string Begin { get; set; }

        public string End { get; set; }

        public string Process { get; set; }
    }
}
