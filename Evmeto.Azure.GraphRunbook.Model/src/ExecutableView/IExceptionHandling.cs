/*
 * Single ExceptionsToErrors flag, shared by invocation and workflow script activities.
 */
namespace Evmeto.Azure.GraphRunbook.Model.ExecutableView
{
    public interface IExceptionHandling
    {
        bool ExceptionsToErrors { get; }
    }
}
