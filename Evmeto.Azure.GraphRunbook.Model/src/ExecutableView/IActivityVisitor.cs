/*
 * Visitor with one overload per activity kind, so IActivity.Accept can dispatch on the concrete
 * activity type.
 */
namespace Evmeto.Azure.GraphRunbook.Model.ExecutableView
{
    public interface IActivityVisitor
    {
        void Visit(IInvocationActivity activity);
        void Visit(IInlineScriptActivity activity);
        void Visit(IJunctionActivity activity);
        void Visit(IWorkflowScriptActivity activity);
    }
}
