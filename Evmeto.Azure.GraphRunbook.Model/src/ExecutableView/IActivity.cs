/*
 * Runbook graph node with a name and entity id, dispatched to a visitor.
 */
namespace Evmeto.Azure.GraphRunbook.Model.ExecutableView
{
    public interface IActivity
    {
        ActivityName Name { get; }
        string EntityId { get; }
        void Accept(IActivityVisitor visitor);
    }
}
