/*
 * Conditional edge between two activities, identified by entity id. It is typed as sequence or
 * pipeline and carries either the output stream or the error stream.
 */
namespace Evmeto.Azure.GraphRunbook.Model.ExecutableView
{
    public interface ILink : IConditionable
    {
        LinkType LinkType { get; }
        LinkStreamType LinkStreamType { get; }
        string SourceActivityEntityId { get; }
        string DestinationActivityEntityId { get; }
    }
}
