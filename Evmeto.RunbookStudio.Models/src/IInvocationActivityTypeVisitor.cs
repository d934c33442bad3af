/*
 * Visitor contracts over three invocation activity types, in a void form and a form that returns
 * T.
 */
namespace Evmeto.RunbookStudio.Models
{
    public interface IInvocationActivityTypeVisitor
    {
        void Visit(InvokeRunbookActivityType activityType);
        void Visit(CommandActivityType activityType);
        void Visit(SmartActivityType activityType);
    }

    /// <summary>
    /// Unlike IDataSourceVisitor&lt;out T&gt;, T here is invariant.
    /// </summary>
    public interface IInvocationActivityTypeVisitor<T>
    {
        T Visit(InvokeRunbookActivityType activityType);
        T Visit(CommandActivityType activityType);
        T Visit(SmartActivityType activityType);
    }
}
