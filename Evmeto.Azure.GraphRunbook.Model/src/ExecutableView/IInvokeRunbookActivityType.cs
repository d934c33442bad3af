namespace Evmeto.Azure.GraphRunbook.Model.ExecutableView
{
    /// <summary>
    /// Invocation type of a child runbook.
    /// </summary>
    public interface IInvokeRunbookActivityType : IInvocationActivityType
    {
    }
}
