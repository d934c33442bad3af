/*
 * Visitor whose overloads tell command invocations apart from runbook invocations.
 */
namespace Evmeto.Azure.GraphRunbook.Model.ExecutableView
{
    public interface IInvocationActivityTypeVisitor
    {
        void Visit(ICommandActivityType activityType);
        void Visit(IInvokeRunbookActivityType activityType);
    }
}
