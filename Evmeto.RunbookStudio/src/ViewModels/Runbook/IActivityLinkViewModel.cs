/*
 * A link between two activities on the runbook diagram. Its ends are stored as parent and child
 * activity id strings plus connection point strings, and GetParent and GetChild return
 * IActivityViewModel values for those ends. The link also carries a condition, link and stream
 * types, an Infragistics diagram connection type and its ActivityLink model.
 */
using Infragistics.Controls.Charts;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public interface IActivityLinkViewModel : IRunbookElementViewModel, IHasTaskScreen
    {
        IActivityViewModel GetChild();
        string ChildActivityId { get; set; }
        string ChildActivityPoint { get; set; }
        ConditionalExpression Condition { get; set; }
        DiagramConnectionType ConnectionType { get; set; }
        LinkStreamType LinkStreamType { get; set; }
        LinkType LinkType { get; set; }
        ActivityLink Model { get;}
        IActivityViewModel GetParent();
        string ParentActivityId { get; set; }
        string ParentActivityPoint { get; set; }
    }
}
