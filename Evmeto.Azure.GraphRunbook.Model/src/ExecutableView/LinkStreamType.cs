/*
 * Which stream a link or output reference carries: output or error.
 */
namespace Evmeto.Azure.GraphRunbook.Model.ExecutableView
{
    public enum LinkStreamType
    {
        Output,
        Error
    }
}
