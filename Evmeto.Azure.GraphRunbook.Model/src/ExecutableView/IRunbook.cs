/*
 * Whole runbook graph: its input parameters, its activities, and the links that join activities by
 * entity id.
 */
using System.Collections.Generic;

namespace Evmeto.Azure.GraphRunbook.Model.ExecutableView
{
    public interface IRunbook
    {
        IEnumerable<IParameter> Parameters { get; }
        IEnumerable<IActivity> Activities { get; }
        IEnumerable<ILink> Links { get; }
    }
}
