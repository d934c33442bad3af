/*
 * Exposes a CheckpointAfter flag for activities that support checkpointing.
 */
namespace Evmeto.Azure.GraphRunbook.Model.ExecutableView
{
    public interface ICheckpointable
    {
        bool CheckpointAfter { get; }
    }
}
