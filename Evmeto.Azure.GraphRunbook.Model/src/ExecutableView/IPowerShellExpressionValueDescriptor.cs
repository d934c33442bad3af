/*
 * Value descriptor whose value comes from a PowerShell expression string.
 */
namespace Evmeto.Azure.GraphRunbook.Model.ExecutableView
{
    public interface IPowerShellExpressionValueDescriptor : IValueDescriptor
    {
        string Expression { get; }
    }
}
