namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// One overload per activity type; a new activity type needs an overload here and in the
    /// generic form below.
    /// </summary>
    public interface IActivityVisitor
    {
        void Visit(CommandActivity activity);
        void Visit(InvokeRunbookActivity activity);
        void Visit(WorkflowScriptActivity activity);
        void Visit(JunctionActivity activity);
        void Visit(InlineScriptActivity activity);
        void Visit(SmartActivity activity);
    }

    /// <summary>
    /// The result-returning form of <see cref="IActivityVisitor"/>.
    /// </summary>
    public interface IActivityVisitor<out T>
    {
        T Visit(CommandActivity activity);
        T Visit(InvokeRunbookActivity activity);
        T Visit(WorkflowScriptActivity activity);
        T Visit(JunctionActivity activity);
        T Visit(InlineScriptActivity activity);
        T Visit(SmartActivity activity);
    }
}
