/*
 * Kind of link between activities: sequence or pipeline.
 */
namespace Evmeto.Azure.GraphRunbook.Model.ExecutableView
{
    public enum LinkType
    {
        Sequence,
        Pipeline
    }
}
